using System;

namespace ProspectDirector.Tools.PDDBX
{
    /// <summary>
    /// A step that the program runs by its class name.
    /// </summary>
    internal interface IDbxAction
    {
        void Execute(DAL dal, String name);
    }
}
