/*
 * Saves noise settings and benchmark results as JSON files under the app's persistent data folder,
 * with one subfolder for each kind. Names are used as file names with no extension added, so names
 * from GetNoiseDataFileNames can be passed straight back to LoadNoiseData or DeleteNoiseDataFile.
 * The save methods create their folder when it is missing, while the read and delete methods log
 * an error and return.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Groups the settings and both filter lists so they serialize to and from a single JSON object.
/// </summary>
[System.Serializable]
public class NoiseDataContainer
{
    public NoiseDataS Data;
    public List<NoiseFilterS> NoiseFilters;
    public List<NoiseFilterS> DWFilters;
}

public static class SaveLoadSystem
{
    /// <summary>
    /// The trailing slash matters because every file path is built by plain concatenation, as in
    /// folder + name.
    /// </summary>
    private static readonly string NOISEFOLDER = $"{Application.persistentDataPath}/NoiseData/";
    private static readonly string BENCHMARKFOLDER = $"{Application.persistentDataPath}/BenchmarkData/";
    public static void DeleteNoiseDataFile(string noiseName)
    {
        if (!Directory.Exists(NOISEFOLDER))
        {
            Debug.LogError("Directory not found at path: " + NOISEFOLDER);
            return;
        }
        string dataFilePath = NOISEFOLDER + noiseName;
        if (File.Exists(dataFilePath))
        {
            File.Delete(dataFilePath);
            return;
        }

        Debug.LogError("File not found at path: " + dataFilePath);
    }
    public static void SaveNoiseData(string name, NoiseDataContainer container)
    {
        if (!Directory.Exists(NOISEFOLDER))
        {
            Directory.CreateDirectory(NOISEFOLDER);
        }

        string dataFilePath = NOISEFOLDER + name;

        // Pretty-printed JSON; WriteAllText replaces any existing file with the same name.
        string json = JsonUtility.ToJson(container, true);

        File.WriteAllText(dataFilePath, json);
    }
    /// <summary>
    /// Returns null after logging when the folder or file is missing or parsing yields null, so
    /// callers must check for null.
    /// </summary>
    public static NoiseDataContainer LoadNoiseData(string name)
    {
        if (!Directory.Exists(NOISEFOLDER))
        {
            Debug.LogError("Directory not found at path: " + NOISEFOLDER);
            return null;
        }
        string dataFilePath = NOISEFOLDER + name;

        if (!File.Exists(dataFilePath))
        {
            Debug.LogError("File not found at path: " + dataFilePath);
            return null;
        }
        string json = File.ReadAllText(dataFilePath);
        NoiseDataContainer noiseData = JsonUtility.FromJson<NoiseDataContainer>(json);
        if (noiseData != null)
        {
            return noiseData;
        }
        else
        {
            Debug.LogError("Failed to parse JSON.");
            return null;
        }



    }
    public static List<string> GetNoiseDataFileNames()
    {
        // Returns null rather than an empty list while the folder does not exist, which is the
        // case before the first SaveNoiseData call.
        if (!Directory.Exists(NOISEFOLDER))
        {
            Debug.LogError("Directory not found at path: " + NOISEFOLDER);
            return null;
        }
        List<string> fileNames = Directory.GetFiles(NOISEFOLDER).Select(x=>
        {
            // Keeps only the bare file name, which matches the name keys the other methods expect.
            return Path.GetFileName(x);
        }).ToList();
        return fileNames;

    }

    public static void SaveBenchmark(string name, Dictionary<string, Dictionary<string, Dictionary<string, float>>> benchResult)
    {
        if (!Directory.Exists(BENCHMARKFOLDER))
        {
            Directory.CreateDirectory(BENCHMARKFOLDER);
        }
        string dataFilePath = BENCHMARKFOLDER + name;
        
        // Newtonsoft handles the nested dictionaries, which Unity's JsonUtility does not
        // serialize.
        string json = JsonConvert.SerializeObject(benchResult,Formatting.Indented);

        File.WriteAllText(dataFilePath, json);
    }
}
