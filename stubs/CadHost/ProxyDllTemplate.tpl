// Stands in for the host's proxy template: the library fills in the placeholders and compiles it.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime {
    public class %SubassemblyClassName_Proxy% {
        public void Draw() { Report("Draw"); }
        public void GetLogicalNames() { Report("GetLogicalNames"); }
        public void GetInputParameters() { Report("GetInputParameters"); }
        public void GetOutputParameters() { Report("GetOutputParameters"); }

        private static void Report(string call) {
            Console.WriteLine(call + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
