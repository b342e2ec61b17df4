// Stand-in for the UnityMainThreadDispatcher script (outside code): actions queued from any thread
// run on the main thread in its Update.
using System;
using System.Collections.Concurrent;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static volatile UnityMainThreadDispatcher _instance;
    private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

    public static UnityMainThreadDispatcher Instance() =>
        _instance ?? throw new Exception("UnityMainThreadDispatcher could not be found in the scene.");

    public void Enqueue(Action action) => _queue.Enqueue(action);

    private void Awake() => _instance = this;

    private void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    private void Update()
    {
        while (_queue.TryDequeue(out var action))
            action();
    }
}
