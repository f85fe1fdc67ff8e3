/*
 * Answers whether two bonus types may combine, using one bitmask per first type.
 */
using UnityEngine;
using System;

public class BonusCombinationMatrix : MonoBehaviour {

    [SerializeField]
    private int[] _matrix = new int[6];

    public int[] matrix
    {
        get{
            return _matrix;
        }

        set{
            _matrix = value;
        }
    }

    public bool IsCompatible( BonusType first, BonusType second) {

        // Bit number second of row first: if _matrix[2] is 5 (binary 101), types 0 and 2 pass with
        // first 2, and type 1 fails.
        return Convert.ToBoolean((_matrix[(int)first] >> (int)second) & 1);
     
    }
}
