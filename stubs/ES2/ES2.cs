// Stand-in for Easy Save 2 (global ES2 class): each identifier names a file under Application.persistentDataPath
// holding one saved value (written as JSON by Newtonsoft.Json); GetFiles lists the files of a folder there.
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class ES2
{
    private static string PathOf(string identifier)
    {
        return Path.Combine(Application.persistentDataPath, identifier);
    }

    public static void Save<T>(T param, string identifier)
    {
        File.WriteAllText(PathOf(identifier), JsonConvert.SerializeObject(param));
    }

    public static T Load<T>(string identifier)
    {
        return JsonConvert.DeserializeObject<T>(File.ReadAllText(PathOf(identifier)));
    }

    public static bool Exists(string identifier)
    {
        return File.Exists(PathOf(identifier));
    }

    public static void Delete(string identifier)
    {
        File.Delete(PathOf(identifier));
    }

    public static string[] GetFiles(string path)
    {
        string folder = PathOf(path);
        if (!Directory.Exists(folder)) return new string[0];
        string[] files = Directory.GetFiles(folder);
        for (int i = 0; i < files.Length; i++)
        {
            files[i] = Path.GetFileName(files[i]);
        }
        return files;
    }
}
