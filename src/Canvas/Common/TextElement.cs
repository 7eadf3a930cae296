/*
 * A canvas element with no members of its own; ToXML writes it as a TextElement child.
 */
namespace ProspectDirector.Core.Canvas.Common
{
    public class TextElement : Element
    {
    }
}
