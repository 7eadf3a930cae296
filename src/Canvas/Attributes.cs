using System;
using System.Collections.Generic;

namespace ProspectDirector.Core.Canvas
{
    /// <summary>
    /// An element's attributes by name. A null value is left out when the document is written.
    /// </summary>
    public sealed class Attributes : Dictionary<String, String>
    {
    }
}
