/*
 * Lists all values of an enum type as a sequence or a new list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Telranex
{
    public static class EnumUtils
    {
        public static IEnumerable<T> GetValues<T>()
        {
            // Enum.GetValues throws if T is not an enum type. For enums, the returned array can be
            // cast directly to T[].
            return (T[])Enum.GetValues(typeof(T));
        }

        public static List<T> ToList<T>()
        {
            return GetValues<T>().ToList();
        }
    }
}
