/*
 * A form-field canvas element with no members of its own; it is read and written as a FormField
 * child.
 */
namespace ProspectDirector.Core.Canvas.Forms
{
    public class FormField : Element
    {
    }
}
