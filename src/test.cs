using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// Looks up a public method on my3DText by name and calls it with one string argument on click.
/// </summary>
public class test : MonoBehaviour {

    public my3DText textTest;
    MethodInfo myMethod;
    public string myMethodName;

    // Use this for initialization
    void Start () {
        // get obj class type
        Type sample_Class_type = typeof(my3DText);

        // get MyMethodName method
        MethodInfo[] methodInfo = sample_Class_type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
        for (int i = 0; i < methodInfo.Length; i++) {
            // The first method with that name wins, whatever its parameters.
            if (myMethodName == methodInfo[i].Name)
            {
                myMethod = methodInfo[i];
                break;
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
	}

    void OnMouseDown()
    {
        // invoke method
        object[] parameters = new object[1];
        parameters[0] = "does it works";
        // Throws if no method matched, since myMethod stays null.
        myMethod.Invoke(textTest, parameters);
    }
}
