/*
 * Pulls atlas texts out of a JSON document. SplitJSON parses the file, and SearchMatchingTexts
 * walks every array element and object property value, collecting each string value that contains
 * the search feature. CreateJsonPartDict then keys each such text by a name cut from it. Results
 * build up in the public jsonPartDict, which callers read after SplitJSON. A reused instance keeps
 * entries from earlier calls, and a later text with the same name replaces the earlier one.
 */
using System.Collections.Generic;

using UnityEngine;
using System.IO;

using Newtonsoft.Json;

using System.Linq;
using Newtonsoft.Json.Linq;
using JsonConverter = Newtonsoft.Json.JsonConverter;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

/// <summary>
/// 将一个文件拆分成多份
/// </summary>
public class JSONSpliter
{

    /// <summary>
    /// Maps the name cut by ExtractFileNames to the full matched string; a text in which no name is
    /// found is stored under the empty key.
    /// </summary>
    public Dictionary<string, string> jsonPartDict=new Dictionary<string, string>();

    private void SaveResults(List<string> texts,string outputPath)
    {
        foreach (var key in jsonPartDict.Keys)
        {
            string mergeJsonPath = Path.Combine(outputPath, $"{key}.atlas.txt");
            string directoryPath = Path.GetDirectoryName(mergeJsonPath);

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            File.WriteAllText(mergeJsonPath, key);
            Debug.Log("save file "+ mergeJsonPath);
        }
    }

    /// <summary>
    /// Returns the dictionary's keys, so two matches with the same name yield one entry. Parse
    /// errors from JToken.Parse and I/O errors from the read are not caught here.
    /// </summary>
    public List<string> SplitJSON(string jsonFilePath, string searchFeature)
    {
        var jsonData = JToken.Parse(ReadFile(jsonFilePath));
       
        List<string> matchingTexts = SearchMatchingTexts(jsonData, searchFeature);

        CreateJsonPartDict(matchingTexts);


        return new List<string>(jsonPartDict.Keys);
    }

    /// <summary>
    /// Only string leaves are tested: property names, numbers and booleans never match, and
    /// string.Contains here is an ordinal, case-sensitive comparison.
    /// </summary>
    private List<string> SearchMatchingTexts(JToken jsonData, string feature)
    {
        List<string> matchingTexts = new List<string>();

        if (jsonData.Type == JTokenType.Array)
        {
            foreach (var item in jsonData)
            {
                matchingTexts.AddRange(SearchMatchingTexts(item, feature));
            }
        }
        else if (jsonData.Type == JTokenType.Object)
        {
            var jsonObject = (JObject)jsonData;
            foreach (var property in jsonObject.Properties())
            {
                matchingTexts.AddRange(SearchMatchingTexts(property.Value, feature));
            }
        }
        else if (jsonData.Type == JTokenType.String)
        {
            // For a string token ToString gives the raw value without quotes, so the stored text
            // is the string itself.
            string textValue = jsonData.ToString();
            if (textValue.Contains(feature))
            {
                matchingTexts.Add(textValue);
            }
        }

        return matchingTexts;
    }

    private List<string> SearchMatchingProperties(JToken jsonData, string searchFeature)
    {
        List<string> matchingTexts = new List<string>();
        SearchRecursive(jsonData, searchFeature, matchingTexts);
        return matchingTexts;
    }

    /// <summary>
    /// Adds each property whose name equals searchFeature exactly, as its JSON text including the
    /// name. It still descends into that property's value, so nested properties of the same name
    /// are listed too.
    /// </summary>
    private void SearchRecursive(JToken token, string searchFeature, List<string> matchingTexts)
    {
        if (token is JObject obj)
        {
            foreach (var property in obj.Children<JProperty>())
            {
                if (property.Name == searchFeature)
                {
                    matchingTexts.Add(property.ToString());
                }
                SearchRecursive(property.Value, searchFeature, matchingTexts);
            }
        }
        else if (token is JArray array)
        {
            foreach (var item in array.Children<JToken>())
            {
                SearchRecursive(item, searchFeature, matchingTexts);
            }
        }
    }

    private void CreateJsonPartDict(List<string> texts)
    {
        foreach (string text in texts)
        {
            string fileName = ExtractFileNames(text);
            jsonPartDict[fileName] = text;
        }
    }

    /// <summary>
    /// Takes the text between the first "\r\n" and the next ".png" after it. Example:
    /// "\r\nhero.png\r\nsize: 512,512" gives endOfLine 0 and endOfPng 6, so Substring(2, 4) is
    /// "hero". Text with only "\n" breaks, or with no ".png" after the first break, yields "".
    /// </summary>
    private string ExtractFileNames(string text)
    {
        string fileName = "";

        int endOfLine = text.IndexOf("\r\n");
        if (endOfLine != -1)
        {
            int endOfPng = text.IndexOf(".png", endOfLine);
            if (endOfPng != -1)
            {
                fileName = text.Substring(endOfLine + 2, endOfPng - endOfLine - 2);
            }
        }
        return fileName;
    }

    private string ReadFile(string filePath)
    {
        return File.ReadAllText(filePath);
    }
}
