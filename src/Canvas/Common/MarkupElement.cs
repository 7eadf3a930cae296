/*
 * A canvas element with no members of its own; ToXML writes it as a MarkupElement child.
 */
namespace ProspectDirector.Core.Canvas.Common
{
    public class MarkupElement : Element
    {
    }
}
