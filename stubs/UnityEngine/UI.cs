// Stand-in for the namespace of Unity's UI package, which DefineClass imports and does not use;
// a namespace needs a type to exist in the built library.
namespace UnityEngine.UI
{
    internal class Namespace
    {
    }
}
