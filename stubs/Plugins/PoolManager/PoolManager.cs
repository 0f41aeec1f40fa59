// Stand-in for the PoolManager object-pool plug-in: named pools of instances of a prefab, spawned and despawned instead of made and destroyed.
using System.Collections.Generic;
using UnityEngine;

public class PoolManager
{
    public enum LimitReachedAction { ReturnNull, Recycle }

    public static readonly PoolManager Pool = new PoolManager();

    readonly Dictionary<string, ObjectPool> pools = new Dictionary<string, ObjectPool>();

    // The pool of that name, or null.
    public ObjectPool this[string name]
    {
        get
        {
            ObjectPool pool;
            return name != null && pools.TryGetValue(name, out pool) ? pool : null;
        }
    }

    // Adding a name that is already there gives the existing pool (with the new prefab); no prefab, no pool.
    public ObjectPool AddPool(string name, GameObject prefab)
    {
        if (name == null || prefab == null) return null;
        ObjectPool pool = this[name];
        if (pool == null) pools[name] = pool = new ObjectPool();
        pool.Prefab = prefab;
        return pool;
    }

    // Makes the initial instances of every pool whose prefab still exists (an earlier run's may be gone).
    public void Preload()
    {
        foreach (ObjectPool pool in pools.Values) if (pool.Prefab != null) pool.Fill();
    }

    public class ObjectPool
    {
        public GameObject Prefab;
        public int MaxInstances;                   // 0: no limit
        public int InitialPoolSize;
        public bool AllowReparenting;              // the game may move spawned instances under its own objects
        public LimitReachedAction LimitReached;

        readonly List<GameObject> free = new List<GameObject>();
        readonly List<GameObject> spawned = new List<GameObject>();    // oldest first

        int Count { get { return free.Count + spawned.Count; } }

        GameObject Make()
        {
            GameObject go = Object.Instantiate(Prefab);
            go.SetActive(false);
            return go;
        }

        internal void Fill()
        {
            Prune();
            while (Count < InitialPoolSize && (MaxInstances <= 0 || Count < MaxInstances)) free.Add(Make());
        }

        // Instances destroyed with their scene leave the pool.
        void Prune()
        {
            free.RemoveAll(go => go == null);
            spawned.RemoveAll(go => go == null);
        }

        // A free instance, else a new one while under MaxInstances, else (Recycle) the oldest spawned one.
        public GameObject Spawn(bool activate)
        {
            Prune();
            GameObject go;
            if (free.Count > 0) { go = free[free.Count - 1]; free.RemoveAt(free.Count - 1); }
            else if (MaxInstances <= 0 || Count < MaxInstances) go = Make();
            else if (LimitReached == LimitReachedAction.Recycle && spawned.Count > 0) { go = spawned[0]; spawned.RemoveAt(0); }
            else return null;
            spawned.Add(go);
            go.SetActive(activate);
            return go;
        }

        public void Despawn(GameObject go)
        {
            if (go == null || !spawned.Remove(go)) return;
            go.SetActive(false);
            free.Add(go);
        }
    }
}
