/*
 * Collects general extension methods: in-place shuffling, list copying and comparison, cutting a
 * string between two markers, gzip-plus-Base64 compression of strings, and geometry helpers for
 * Xamarin.Forms rectangles. Compress and Decompress are a matched pair. Decompress reads the
 * 4-byte uncompressed length that Compress writes in front of the gzip data, so it only accepts
 * strings in that layout. Shuffle draws from the public Random field, which callers can replace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Common.Utils
{
    public static class ExtensionMethods
    {
        #region Public variables

        public static Random Random = new Random();

        #endregion


        #region Public extension methods

        /// <summary>
        /// Fisher–Yates shuffle from the end: in a 4-item list, positions 3, 2 and 1 each swap with
        /// a random index from 0 up to and including themselves. Lists of 0 or 1 item are left
        /// unchanged.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            int n = list.Count;

            while (n > 1)
            {
                n--;

                int k = Random.Next(n + 1);
                T value = list[k];

                list[k] = list[n];
                list[n] = value;
            }
        }


        /// <summary>
        /// Copies count items starting at startIndex into a new list and leaves the source
        /// unchanged. Count 0 returns an empty list, and running past the end throws.
        /// </summary>
        public static IList<T> SubList<T>(this IList<T> list, int startIndex, int count)
        {
            List<T> returnValue = new List<T>();

            for (int i = startIndex; i < startIndex + count; i++)
            {
                returnValue.Add(list[i]);
            }

            return returnValue;
        }


        /// <summary>
        /// Compares item by item with Equals, so order matters; a null item in the first list
        /// throws NullReferenceException.
        /// </summary>
        public static bool Identical<T>(this IList<T> list, IList<T> otherList)
        {
            if (list.Count != otherList.Count)
            {
                return false;
            }

            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].Equals(otherList[i]))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Returns the text between the first preString and the next postString after it; a null or
        /// empty marker means the start or end of the string. Example: "a[bc]d" with "[" and "]"
        /// finds index 1 and index 4, giving Substring(2, 2) = "bc". If either marker is missing,
        /// the result is empty.
        /// </summary>
        public static string SubString(this string str, string preString, string postString)
        {
            if (preString == null)
            {
                preString = string.Empty;
            }
            if (postString == null)
            {
                postString = string.Empty;
            }

            int preIndex = preString == string.Empty ? 0 : str.IndexOf(preString);

            if (preIndex >= 0)
            {
                // The search for postString starts after the end of preString, so it can't match
                // inside preString itself.
                int postIndex = postString == string.Empty ? str.Length : str.IndexOf(postString, preIndex + preString.Length);

                if (postIndex >= 0)
                {
                    return str.Substring(preIndex + preString.Length, postIndex - (preIndex + preString.Length));
                }
            }

            return string.Empty;
        }


        public static string Compress(this string str)
        {
            byte[] inputByteArray = Encoding.UTF8.GetBytes(str);
            var output = new MemoryStream();

            // leaveOpen true keeps output usable after the gzip stream is disposed. Disposing is
            // what writes the final gzip block, so the bytes are read only after the using block
            // ends.
            using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
            {
                gzip.Write(inputByteArray, 0, inputByteArray.Length);
            }

            output.Position = 0;

            var outputBytes = new byte[output.Length];
            output.Read(outputBytes, 0, outputBytes.Length);

            // Result layout: 4 bytes of uncompressed UTF-8 length in BitConverter byte order, then
            // the gzip data, all Base64-encoded.
            var outputBytesEx = new byte[outputBytes.Length + 4];

            Buffer.BlockCopy(outputBytes, 0, outputBytesEx, 4, outputBytes.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(inputByteArray.Length), 0, outputBytesEx, 0, 4); // add int32 to beginning of byteArray that beholds uncompressed length

            return Convert.ToBase64String(outputBytesEx);
        }


        public static string Decompress(this string str)
        {
            byte[] totalOutputBytes;
            byte[] inputBytes = Convert.FromBase64String(str);

            using (var inputBytesStream = new MemoryStream())
            {
                // The prefix alone sets the output size. Input shorter than 4 bytes throws here,
                // and a prefix of 0 gives an empty string.
                int dataLength = BitConverter.ToInt32(inputBytes, 0);
                inputBytesStream.Write(inputBytes, 4, inputBytes.Length - 4);
                totalOutputBytes = new byte[dataLength];

                inputBytesStream.Position = 0;

                using (var gzip = new GZipStream(inputBytesStream, CompressionMode.Decompress))
                {
                    int offset = 0;
                    int bytesRead;

                    // GZipStream.Read may return fewer bytes than asked for, so reading repeats
                    // until the buffer is full or the stream ends. If it ends early, the unfilled
                    // bytes stay zero and are decoded too.
                    while (offset < totalOutputBytes.Length && (bytesRead = gzip.Read(totalOutputBytes, offset, totalOutputBytes.Length - offset)) > 0)
                    {
                        offset += bytesRead;
                    }
                }
            }

            return Encoding.UTF8.GetString(totalOutputBytes, 0, totalOutputBytes.Length);
        }

        #endregion


        #region Xamarin.Forms

        public static Xamarin.Forms.Point Position(this Xamarin.Forms.Rectangle rect)
        {
            return new Xamarin.Forms.Point(rect.X, rect.Y);
        }


        public static Xamarin.Forms.Size Size(this Xamarin.Forms.Rectangle rect)
        {
            return new Xamarin.Forms.Size(rect.Width, rect.Height);
        }


        /// <summary>
        /// Grows the rectangle by value on every side: (10, 10, 20, 20) inflated by 2 becomes (8,
        /// 8, 24, 24). Deflate shrinks it the same way and gives a negative size once value exceeds
        /// half the width or height.
        /// </summary>
        public static Xamarin.Forms.Rectangle Inflate(this Xamarin.Forms.Rectangle rect, double value)
        {
            return new Xamarin.Forms.Rectangle(rect.X - value, rect.Y - value, rect.Width + (value * 2), rect.Height + (value * 2));
        }


        public static Xamarin.Forms.Rectangle Deflate(this Xamarin.Forms.Rectangle rect, double value)
        {
            return new Xamarin.Forms.Rectangle(rect.X + value, rect.Y + value, rect.Width - (value * 2), rect.Height - (value * 2));
        }

        /// <summary>
        /// Each of the four values is floored on its own, so the right edge X + Width can move left
        /// by almost two units.
        /// </summary>
        public static Xamarin.Forms.Rectangle Floor(this Xamarin.Forms.Rectangle rect)
        {
            return new Xamarin.Forms.Rectangle(Math.Floor(rect.X), Math.Floor(rect.Y), Math.Floor(rect.Width), Math.Floor(rect.Height));
        }


        public static Xamarin.Forms.Rectangle Ceiling(this Xamarin.Forms.Rectangle rect)
        {
            return new Xamarin.Forms.Rectangle(Math.Ceiling(rect.X), Math.Ceiling(rect.Y), Math.Ceiling(rect.Width), Math.Ceiling(rect.Height));
        }


        /// <summary>
        /// Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public static Xamarin.Forms.Rectangle Round(this Xamarin.Forms.Rectangle rect)
        {
            return new Xamarin.Forms.Rectangle(Math.Round(rect.X), Math.Round(rect.Y), Math.Round(rect.Width), Math.Round(rect.Height));
        }

        #endregion
    }
}
