/*
 * Base of every canvas element; each instance has its own attribute dictionary.
 */
namespace ProspectDirector.Core.Canvas
{
    public class Element
    {
        public Attributes Attributes { get; } = new Attributes();
    }
}
