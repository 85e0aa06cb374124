/*
 * Saves shared map views as JSON files and loads them back: GetFileName makes a random GUID name
 * ending in .json, CreateJsonFile writes the given text under a name in a folder it creates when
 * missing, and ReadJsonFile deserializes such a file into a MapObject.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace FileManager
{
    /// <summary>
    /// The view of a map that a user shares: its center, zoom and the ids of the layers shown.
    /// </summary>
    [DataContract]
    public class MapObject
    {
        [DataMember]
        public double[] center { get; set; }

        [DataMember]
        public int zoom { get; set; }

        [DataMember]
        public string[] layers { get; set; }
    }

    public static class FileManager
    {
        public static string GetFileName()
        {
            return Guid.NewGuid() + ".json";
        }

        public static string CreateJsonFile(string json, string fileName, string folder)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, fileName), json);
            // Only the bare name is returned, so readers must pass the same folder again.
            return fileName;
        }

        public static MapObject ReadJsonFile(string fileName, string folder)
        {
            using (FileStream stream = File.OpenRead(Path.Combine(folder, fileName)))
            {
                return (MapObject)new DataContractJsonSerializer(typeof(MapObject)).ReadObject(stream);
            }
        }
    }
}
