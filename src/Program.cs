using System;

namespace ProspectDirector.Tools.PDDBX
{
    internal static class Program
    {
        /// <summary>
        /// Runs the steps named on the command line, in the order given, e.g. "CanvasV11 CanvasV12".
        /// </summary>
        internal static void Main(String[] args)
        {
            var dal = new DAL();
            foreach (var name in args)
            {
                var type = Type.GetType(typeof(Program).Namespace + "." + name, true);
                var action = (IDbxAction)Activator.CreateInstance(type);
                action.Execute(dal, name);
            }
        }
    }
}
