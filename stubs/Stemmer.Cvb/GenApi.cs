// Stand-in for the Stemmer Imaging Common Vision Blox (CVB) .NET SDK, namespace Stemmer.Cvb.GenApi (vendor
// assemblies, not served): the GenICam node map and the node kinds the IdInline camera path reads and sets.
// Without a CVB runtime no device is opened, so no node map is ever filled.
namespace Stemmer.Cvb.GenApi;

/// <summary>A device's GenICam features by name.</summary>
public class NodeMap : IDisposable
{
    private readonly Dictionary<string, Node> _nodes = new();

    public Node this[string name] => _nodes[name];

    public void Dispose()
    {
    }
}

/// <summary>Base of every feature node.</summary>
public abstract class Node
{
}

public class CommandNode : Node
{
    public void Execute()
    {
    }
}

public class FloatNode : Node
{
    public double Value { get; set; }
}

public class IntegerNode : Node
{
    public long Value { get; set; }
}

public class BooleanNode : Node
{
    public bool Value { get; set; }
}

public class EnumerationNode : Node
{
    public string Value { get; set; } = "";
}
