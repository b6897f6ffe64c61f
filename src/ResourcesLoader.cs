/*
 * Holds plain config classes that Newtonsoft.Json maps to and from indented JSON: PackageCfg for a
 * package description, CharacterCfg for characters and their costumes, and SceneCfg for a scene
 * with its models. Public fields map to JSON keys of the same names.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using UnityEngine;


public class PackageCfg
{
    public string type;

    public string file;
    public string previewFile;
    public string title;
    public string author;
    public string description;
    public string stereoMode;

    /// <summary>
    /// Returns a new instance built from the JSON and leaves this one unchanged, so callers must
    /// use the return value.
    /// </summary>
    public PackageCfg Read(string json)
    {
        return JsonConvert.DeserializeObject<PackageCfg>(json);
    }
    public string Write()
    {
        return JsonConvert.SerializeObject(this, Formatting.Indented);
    }
}

public class CharacterCfg
{
    public string type;
    public string name;
    public string id;
    public string encrypt;
    public string version;


    /// <summary>
    /// Each Character carries its own list of Costume entries, which nest in the JSON as arrays
    /// inside the list array.
    /// </summary>
    public List<Character> list;


    /// <summary>
    /// Like PackageCfg.Read, this returns a fresh object rather than filling the current one.
    /// </summary>
    public CharacterCfg Read(string json)
    {
        return JsonConvert.DeserializeObject<CharacterCfg>(json);
    }

    public string Write()
    {
        return JsonConvert.SerializeObject(this, Formatting.Indented);
    }

    /// <summary>
    /// Builds a sample with two characters, the first with two costumes and the second with one,
    /// and only logs its JSON; nothing is saved or returned.
    /// </summary>
    public void WriteExample()
    {
        CharacterCfg cfg = new CharacterCfg
        {
            type = "STD2_0",
            name = "合集",
            id = "1716206076092",
            encrypt = "",
            version = "1",

            list = new List<Character>()
         {
             new Character
             {
                 id="",
                 character="201",
                 avatar="",
                costume=new List<Costume>()
                  {
                  new Costume
                  {

                   name="201_1",
                   path="1b80974cbafa6f6d5e8bf68ced1a0105.bin"
                  },
                  new Costume
                  {
                      name="201_2",
                   path="0a2204dd35e564f8ce20e7ea9d90943d.bin"
                  }



                  }
             },
              new Character
             {
                 id="",
                 character="202",
                 avatar="",
                 costume=new List<Costume>()
                  {
                  new Costume
                  {

                   name="202",
                   path="9ce57b58c93ac42fa2335a14f356a773.bin"
                  }
                  


                  }
              }
         }
        };
        Debug.Log(JsonConvert.SerializeObject(cfg, Formatting.Indented));
    }

    public class Character
    {
        public string id;
        public string character;
        public string avatar;

        public List<Costume> costume;

    }
    public class Costume
    {
        public string name;
        public string path;
    }
}
[Serializable]
public class SceneCfg
{
    /// <summary>
    /// Defaults to "Scene", so a new instance writes that type unless it is changed.
    /// </summary>
    public string type = "Scene";
    public string name;
    public string description;
    public List<ModelCfg> Models;

    public void Write(string path = null, bool isOverride = false)
    {
        
        // Vector3Converter is passed to the serializer as a converter, and the indented JSON goes
        // to FileUtil.SaveFile with the given path.
        FileUtil.SaveFile(JsonConvert.SerializeObject(this, Formatting.Indented, new Vector3Converter()), path, true);
          
    }

}
