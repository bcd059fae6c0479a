namespace Ixvozo.File
{
    using KPL.Core.Libraries;
    using Microsoft.DirectX.Direct3D;

    /// <summary>
    /// Loads model files (.x files in text form), found the same way as textures: through the
    /// program's media folders.
    /// </summary>
    internal static class ModelFile
    {
        public static Mesh Load(Device device, string Filename)
        {
            string fileName = MediaHelper.FindFile(Filename, true, false);
            if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName))
            {
                throw new System.Exception("The model file does not exist: " + System.IO.Path.GetFileName(Filename));
            }
            return Mesh.FromFile(fileName, MeshFlags.Managed, device);
        }
    }
}
