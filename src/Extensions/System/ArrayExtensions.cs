using System;
using System.Collections.Generic;
using System.Linq;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Extensions.System
{
    internal static class ArrayExtensions
    {
        /// <summary>
        /// Creates a sub array of the first array. Stack Overflow 
        /// http://stackoverflow.com/questions/943635/getting-a-sub-array-from-an-existing-array
        /// </summary>   
        /// <param name="data">Data container</param>
        /// <param name="index">Index to copy the array from.</param>
        /// <param name="length">Length of array to copy.</param> 
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            // Returns a shallow copy. {1,2,3,4}.SubArray(1, 2) gives {2,3}. Array.Copy throws if
            // index + length runs past the end.
            T[] subArray = new T[length];
            Array.Copy(data, index, subArray, 0, length);
            return subArray;
        }
    }
}
