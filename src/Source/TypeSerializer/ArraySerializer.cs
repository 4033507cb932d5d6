/*
 * Writes any array as its rank, each dimension length, then the elements flattened into one
 * sequence, and rebuilds it by reading the same order back. Deserialize reuses or creates the
 * array instance, queues one asynchronous load per element and only refills the dimensions once
 * every element has arrived, so Serialize and Deserialize must keep the exact same layout.
 */
using System;
using System.Collections.Generic;

namespace SaveIt.TypeSerializer 
{
    /// <summary>
    /// This is a helper serializer used to serialize all multi dimensional and irregular arrays.
    /// </summary>
    public class ArraySerializer : ITypeSerializer
    {
        public bool IsUsable(Type type)
        {
            return type.IsArray;
        }

        public void Serialize(object what, SaveContext context)
        {
            System.Array whatArray = (System.Array)what;

            // Rank and lengths come first so Deserialize can size the array before any element is
            // read; for an int[2,3] this writes 2, 2, 3.
            context.Save(whatArray.Rank);
            for (int i = 0; i < whatArray.Rank; i++)
            {
                context.Save(whatArray.GetLength(i));
            }

            List<object> flattenedArray = ArrayHelper.FlattenMulti(whatArray, null);

            for (int i = 0; i < flattenedArray.Count; i++)
            {
                context.Save(flattenedArray[i]);
            }
        }

        public void Deserialize(Type type, LoadContext context)
        {
            int rank = context.Load<int>();
            List<object> lengths = new List<object>();
            // Product of all lengths gives the element count; for lengths 2 and 3 it becomes 6,
            // and any zero length makes it 0.
            int rawLength = 1;

            for (int i = 0; i < rank; i++)
            {
                int length = context.Load<int>();
                rawLength *= length;
                lengths.Add(length);
            }

            object instance = context.CurrentInstance;

            if (context.CurrentInstance == null)
            {
                instance = Activator.CreateInstance(type, lengths.ToArray());
                context.CurrentInstance = instance;
            }

            object[] rawValues = new object[rawLength];
            int loadCount = 0;

            Action onFinishedLoading = 
                () =>
                {
                    System.Array instanceArray = (System.Array)instance;
                    int index = 0;

                    ArrayHelper.Dimensionalize(rawValues, instanceArray, 0, ref index);
                };

            for (int i = 0; i < rawLength; i++)
            {
                // Copy of i so each callback writes its own slot; capturing i would leave every
                // callback seeing the loop's final value.
                int valueIndex = i;
                context.Load((result) =>
                {
                    rawValues[valueIndex] = result;
                    loadCount++;

                    if (loadCount == rawLength)
                    {
                        onFinishedLoading();
                    }
                } );
            }

            //If there's no elements to load we can call OnFinishedLoading directly otherwise we wait for all elements to be loaded asynchronously.
            if (rawLength == 0)
            {
                onFinishedLoading();
            }
        }
    }
}
