using System.Reflection;

// The product's server controls. The compiled business-object families reference this assembly;
// the generated source uses none of its types yet, so it holds none.
[assembly: AssemblyTitle("ServerControls")]
