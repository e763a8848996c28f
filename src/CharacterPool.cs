using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Scene objects made ahead from prefabs under Resources and reused: a view that has left the
/// scene (inactive) is handed out again for the next battle object of the same prefab.
/// </summary>
public class CharacterPool
{
    private readonly Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();

    public void Add(string path)
    {
        GameObject instance = Create(path);
        if (instance != null)
        {
            instance.SetActive(false);
        }
    }

    /// <summary>
    /// An idle instance of the prefab, made active; null when there is no such prefab.
    /// </summary>
    public GameObject GetResource(string path)
    {
        List<GameObject> instances;
        GameObject instance = pool.TryGetValue(path, out instances) ? instances.FirstOrDefault(o => o != null && !o.activeSelf) : null;
        if (instance == null)
        {
            instance = Create(path);
        }
        if (instance != null)
        {
            instance.SetActive(true);
        }
        return instance;
    }

    private GameObject Create(string path)
    {
        GameObject prefab = Resources.Load(path) as GameObject;
        if (prefab == null)
        {
            return null;
        }
        GameObject instance = Object.Instantiate(prefab);
        List<GameObject> instances;
        if (!pool.TryGetValue(path, out instances))
        {
            pool[path] = instances = new List<GameObject>();
        }
        instances.Add(instance);
        return instance;
    }
}
