/*
 * Holds one object-table row pairing a live object with its serializable form; the NonSerialized
 * fields carry load-time callback and slot state.
 */
using System;

namespace SaveIt
{
    #region Internal common classes
    internal class TableEntry
    {
        public object Object;
        public SerializableObject SerializableObject;

        [NonSerialized]
        public System.Action OnLoaded;
        [NonSerialized]
        public int CurrentSlot;

        public TableEntry(object obj, SerializableObject ser)
        {
            Object = obj;
            SerializableObject = ser;
        }
    }
    #endregion
}
