/*
 * Adds to the DLL class an int list, empty when created.
 */
using System.Collections.Generic;

namespace DebenuPDFLibraryDLL0913
{
    partial class DLL
    {
        private List<int> shutDownList = new List<int>();
    }
}
