using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEZA.Data.Utilities;

namespace DRAVEZA.Tests
{
    /// <summary>
    /// Builds test frames by hand, as the DRAVEZA.Data packets build them and
    /// <c>Utility.TryToConvert</c> recognises them, and prints frames as hex.
    /// </summary>
    internal static class Frames
    {
        /// <summary>
        /// A frame of the given length (check bytes included) that starts with the hex bytes in
        /// head, has the hex bytes in values from index on, is zero elsewhere and ends with its
        /// check bytes.
        /// </summary>
        public static List<byte> Make(int length, string head, int index = 0, string values = "")
        {
            List<byte> data = Body(length, head, index, values);
            Utility.AddCheckSumBytes(data);
            return data;
        }

        /// <summary>
        /// The same frame without its check bytes.
        /// </summary>
        public static List<byte> Body(int length, string head, int index = 0, string values = "")
        {
            List<byte> data = new List<byte>(new byte[length - 2]);
            Put(data, 0, head);
            Put(data, index, values);
            return data;
        }

        public static string Hex(IEnumerable<byte> data)
        {
            return BitConverter.ToString(data.ToArray()).Replace("-", " ");
        }

        private static void Put(List<byte> data, int index, string hex)
        {
            foreach (string b in hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                data[index++] = Convert.ToByte(b, 16);
            }
        }
    }
}
