/*
 * Saves any object graph to a file with BinaryFormatter and reads it back cast to the requested
 * type.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class SerializeData : MonoBehaviour
{
    public static void SaveFile(object data, string destination)
    {
        FileStream file;

        // An existing file is opened for writing; otherwise a new one is created.
        if (File.Exists(destination)) file = File.OpenWrite(destination);
        else file = File.Create(destination);

        BinaryFormatter bf = new BinaryFormatter();
        bf.Serialize(file, data);
        file.Close();
    }


    public static T LoadFile<T>(string destination)
    {
        FileStream file;

        T res = default(T);

        // A missing file logs an error and returns default(T), which is null for reference types.
        if (File.Exists(destination)) file = File.OpenRead(destination);
        else
        {
            Debug.LogError("File not found");
            return res;
        }

        
        BinaryFormatter bf = new BinaryFormatter();
        // The cast throws InvalidCastException when the stored object is not a T.
        res = (T)bf.Deserialize(file);
        file.Close();
        return res;
    }
}
