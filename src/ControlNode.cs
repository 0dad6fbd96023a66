using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Framework component base: Unity calls Awake by name, and subclasses may override it.
/// </summary>
public class MagicBehaviour : MonoBehaviour
{
    public virtual void Awake()
    {
    }
}

/// <summary>
/// A node of the game's tree of managers and states. Each node sits on its own GameObject below the
/// root; a parent keeps its children, and messages reach every enabled node.
/// </summary>
public partial class ControlNode : MagicBehaviour
{
    private ControlNode parent;

    public List<ControlNode> ChildList = new List<ControlNode>();

    /// <summary>The root node that the host starts.</summary>
    public static ControlNode Root { get; internal set; }

    public static ControlNode aFD
    {
        get { return Root; }
    }

    public ControlNode Parent
    {
        get { return parent; }
    }

    /// <summary>
    /// The node of type T below the root, created on first use on a GameObject of its own. A State
    /// starts disabled. This stands for the scene that held every node.
    /// </summary>
    public static ControlNode GetNode(System.Type type)
    {
        ControlNode node = (ControlNode)Object.FindObjectsOfType(type).FirstOrDefault();
        if (node != null)
        {
            return node;
        }
        GameObject gameObject = new GameObject(type.Name);
        if (Root)
        {
            gameObject.transform.SetParent(Root.transform);
        }
        return (ControlNode)gameObject.AddComponent(type);
    }

    public static T GetNode<T>() where T : ControlNode
    {
        return (T)GetNode(typeof(T));
    }

    public T FindControlNode<T>() where T : ControlNode
    {
        return GetNode<T>();
    }

    /// <summary>Adds a child. A State child is shown, modal.</summary>
    public void AddChild(ControlNode node, bool modal = true)
    {
        node.parent?.ChildList.Remove(node);
        node.parent = this;
        ChildList.Add(node);
        if (node is State state)
        {
            state.IsModal = modal;
            state.enabled = true;
        }
    }

    public void d(ControlNode node)
    {
        AddChild(node);
    }

    /// <summary>Detaches a child without closing it.</summary>
    public void RemoveChild(ControlNode node)
    {
        if (ChildList.Remove(node))
        {
            node.parent = null;
        }
    }

    public void e(ControlNode node)
    {
        RemoveChild(node);
    }

    /// <summary>Called when a child state closes.</summary>
    public virtual void ChildClosed(ControlNode child)
    {
    }

    /// <summary>True while this node hangs below the root (or is the root).</summary>
    public bool IsAttached()
    {
        for (ControlNode node = this; node != null; node = node.parent)
        {
            if (node == Root)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Hands a message object to every enabled node until one marks it handled; no node after
    /// that one gets it. The flag is kept for the callers and changes nothing.
    /// </summary>
    public static void Broadcast(object message, bool toAll)
    {
        bool handled = false;
        foreach (ControlNode node in Object.FindObjectsOfType(typeof(ControlNode)).Cast<ControlNode>().ToArray())
        {
            if (node && node.enabled && !handled)
            {
                node.OnEvent(message, ref handled);
            }
        }
    }

    public static void DispatchEvent(object message, bool toAll)
    {
        Broadcast(message, toAll);
    }

    public static void Create(object message, bool toAll)
    {
        Broadcast(message, toAll);
    }

    public static void A(object message, bool toAll)
    {
        Broadcast(message, toAll);
    }

    /// <summary>
    /// The message handler. Its base hands the message on to the handler's other names, so an
    /// override of any of them sees it.
    /// </summary>
    public virtual void OnEvent(object message, ref bool handled)
    {
        A(message, ref handled);
        HandleEvent(message, ref handled);
        HandleInput(message, ref handled);
    }

    public virtual void A(object message, ref bool handled)
    {
    }

    public virtual void HandleEvent(object message, ref bool handled)
    {
    }

    public virtual void HandleInput(object message, ref bool handled)
    {
    }
}
