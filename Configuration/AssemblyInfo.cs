using System.Reflection;

// The product's configuration classes. The compiled business-object families reference this assembly;
// the generated source uses none of its types yet, so it holds none.
[assembly: AssemblyTitle("Configuration")]
