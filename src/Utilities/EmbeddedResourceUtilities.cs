/*
 * An extension helper that reads a whole embedded manifest resource into a byte array and passes
 * it to a callback, which runs synchronously before both streams are disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace QUATATIX.Thrusters
{
    public static class EmbeddedResourceUtilities
    {
        public static void UseEmbeddedResource(this Assembly assembly, string resourcePath, Action<byte[]> whatToDoWithResource)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            {
                using (var memStream = new MemoryStream((int)stream.Length))
                {
                    stream.CopyTo(memStream);

                    whatToDoWithResource(memStream.ToArray());
                }
            }
        }
    }
}
