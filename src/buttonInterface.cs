/*
 * Turns the object into a click-to-call button. Start finds the component whose full type name
 * equals myTypeName and the first instance method, public or not, named myMethodName. OnMouseDown
 * then invokes that method with no arguments. listComponents returns the types of every component
 * on the object.
 */
using UnityEngine;
using System;
using System.Reflection;

public class buttonInterface : MonoBehaviour {
	
	public string	myMethodName;
	public	string	myTypeName;
	
	private MethodInfo			myMethod;
	private Component			scriptType;
	
	public Type[] listComponents()
	{
		Component[] temp;

		temp = GetComponents(typeof(Component));
		
		Type[] list;
		list = new Type[temp.Length];
		for (int x = 0; x < temp.Length; x++)
			list[x] = temp[x].GetType();
		return list;
	}

	private void initButton()
	{
		Component[] scriptList = GetComponents(typeof(Component));
		for (int x = 0; x < scriptList.Length;x++) {
			// ToString gives the namespace-qualified type name, so myTypeName must match it
			// exactly.
			if (myTypeName == scriptList[x].GetType().ToString()) {
				scriptType = scriptList[x];
				break;
			}
		}
		
		MethodInfo[] methodList;
		methodList = scriptType.GetType().GetMethods(BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance
													 | BindingFlags.NonPublic);
		// Overloads are not told apart: the first method with the name wins, and because it is
		// called with null arguments it must take none.
		for (int x = 0; x < methodList.Length; x++) {
			if (myMethodName == methodList[x].Name) {
				myMethod = methodList[x];
				break;
			}
		}
		Debug.Log(myTypeName + " " + myMethodName);
	}
	
	// Use this for initialization
	void Start () {
		initButton();
	}
	
	void OnMouseDown()
	{
		object t = GetComponent(myTypeName);
		myMethod.Invoke(t, null);
	}

	private void Test()
	{
		Debug.Log("It's working!");
	}
}
