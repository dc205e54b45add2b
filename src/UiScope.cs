/*
 * Indexes the UiNode components under this object by Id, so UI elements can be fetched by key
 * instead of by scene path. Refresh rebuilds the dictionary in Awake and, optionally, in OnEnable.
 * Every keyed lookup goes through GetNode, which rebuilds an empty index and logs an error on a
 * miss. The typed helpers then fetch a component from the node: Get returns null and logs an
 * error, while Require throws. Path bypasses the index entirely and resolves a transform path
 * relative to this scope.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UiScope : MonoBehaviour
{
    /// <summary>
    /// Passed to GetComponentsInChildren. When false, nodes on inactive objects are left out of the
    /// index until a later Refresh finds them active.
    /// </summary>
    [SerializeField] private bool includeInactive = true;
    [SerializeField] private bool refreshOnEnable = true;

    private readonly Dictionary<string, UiNode> nodes = new Dictionary<string, UiNode>();

    private void Awake()
    {
        Refresh();
    }

    private void OnEnable()
    {
        if (refreshOnEnable)
            Refresh();
    }

    public void Refresh()
    {
        // Clearing first drops nodes that were destroyed or moved out of this hierarchy since the
        // last scan.
        nodes.Clear();

        var foundNodes = GetComponentsInChildren<UiNode>(includeInactive);

        foreach (var node in foundNodes)
        {
            if (node == null)
                continue;

            // Id falls back to the object name, so a node is skipped here only when both the id
            // and the name are blank.
            if (string.IsNullOrWhiteSpace(node.Id))
                continue;

            // The node found first keeps the key. Later duplicates are only reported with both
            // hierarchy paths and are never reachable by id.
            if (nodes.ContainsKey(node.Id))
            {
                Debug.LogWarning(
                    $"[UiScope] Duplicate UiNode id '{node.Id}' in scope '{name}'.\n" +
                    $"First: {GetPath(nodes[node.Id].transform)}\n" +
                    $"Second: {GetPath(node.transform)}",
                    this);

                continue;
            }

            nodes.Add(node.Id, node);
        }
    }

    public GameObject Get(string id)
    {
        var node = GetNode(id);

        return node != null
            ? node.gameObject
            : null;
    }

    public Transform GetTransform(string id)
    {
        var node = GetNode(id);

        return node != null
            ? node.transform
            : null;
    }

    public T Get<T>(string id) where T : Component
    {
        var node = GetNode(id);

        if (node == null)
            return null;

        var component = node.GetComponent<T>();

        if (component == null)
        {
            Debug.LogError(
                $"[UiScope] UiNode '{id}' found, but component '{typeof(T).Name}' is missing.\n" +
                $"Path: {GetPath(node.transform)}",
                node.gameObject);

            return null;
        }

        return component;
    }

    /// <summary>
    /// Get has already logged the specific cause before this throws a plain System.Exception. Use
    /// this for elements the caller cannot work without.
    /// </summary>
    public T Require<T>(string id) where T : Component
    {
        var component = Get<T>(id);

        if (component == null)
        {
            throw new Exception(
                $"[UiScope] Required component '{typeof(T).Name}' with id '{id}' not found in scope '{name}'.");
        }

        return component;
    }

    public Button Button(string id)
    {
        return Get<Button>(id);
    }

    public TMP_Text Text(string id)
    {
        return Get<TMP_Text>(id);
    }

    public Image Image(string id)
    {
        return Get<Image>(id);
    }

    public RectTransform Rect(string id)
    {
        return Get<RectTransform>(id);
    }

    public T Path<T>(string path) where T : Component
    {
        // Transform.Find takes a slash-separated path relative to this scope, for example
        // "Panel/Title", and does not use the UiNode index.
        var target = transform.Find(path);

        if (target == null)
        {
            Debug.LogError($"[UiScope] Path not found: '{path}' in scope '{name}'.", this);
            return null;
        }

        var component = target.GetComponent<T>();

        if (component == null)
        {
            Debug.LogError(
                $"[UiScope] Path '{path}' found, but component '{typeof(T).Name}' is missing.\n" +
                $"Full Path: {GetPath(target)}",
                target.gameObject);

            return null;
        }

        return component;
    }

    private UiNode GetNode(string id)
    {
        // An empty index triggers a rescan. A scope that really has no nodes therefore rescans its
        // children on every lookup.
        if (nodes.Count == 0)
            Refresh();

        // A null id makes Dictionary.TryGetValue throw ArgumentNullException instead of reaching
        // the error log below.
        if (nodes.TryGetValue(id, out var node))
            return node;

        Debug.LogError($"[UiScope] UiNode not found: '{id}' in scope '{name}'.", this);
        return null;
    }

    /// <summary>
    /// Walks up to the scene root, prepending each parent's name. A Button under Panel under Canvas
    /// yields "Canvas/Panel/Button".
    /// </summary>
    private static string GetPath(Transform target)
    {
        var path = target.name;

        while (target.parent != null)
        {
            target = target.parent;
            path = target.name + "/" + path;
        }

        return path;
    }
}
