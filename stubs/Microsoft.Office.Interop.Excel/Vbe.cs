// Stand-in for the VBA extensibility interop (Microsoft.Vbe.Interop), carried in the Excel
// stand-in's assembly. Only the types are here: the stand-in Excel keeps "Trust access to the
// VBA project object model" off, so Workbook.VBProject throws before any of them is reached.
namespace Microsoft.Vbe.Interop
{
    public enum vbext_ComponentType { vbext_ct_StdModule = 1 }

    public interface VBProject
    {
        VBComponents VBComponents { get; }
    }

    public interface VBComponents
    {
        VBComponent Add(vbext_ComponentType ComponentType);

        void Remove(VBComponent VBComponent);
    }

    public interface VBComponent
    {
        CodeModule CodeModule { get; }
    }

    public interface CodeModule
    {
        void AddFromString(string String);
    }
}
