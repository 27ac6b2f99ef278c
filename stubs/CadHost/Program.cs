// Stands in for the host, the road-design CAD program: it creates the subassembly by name and calls it as the host does.
using System;

class Program {
    static void Main() {
        object subassembly = Activator.CreateInstance(Type.GetType("Subassembly.DroppedKerb_K2D, DroppedKerb_K2D", true));
        foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }) {
            subassembly.GetType().GetMethod(method).Invoke(subassembly, null);
        }
    }
}
