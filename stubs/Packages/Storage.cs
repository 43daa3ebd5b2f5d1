// Stand-in for the PCLStorage package: real files in the app's data folder. The platform host may point
// LocalStorage at another folder.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { OpenIfExists }

    public interface IFile
    {
        string Path { get; }
    }

    public static class FileSystem
    {
        public static LocalFileSystem Current { get; } = new LocalFileSystem();
    }

    public class LocalFileSystem
    {
        public Folder LocalStorage { get; set; } =
            new Folder(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BraneTro"));
    }

    public class Folder
    {
        public Folder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<IFile> CreateFileAsync(string name, CreationCollisionOption option)
        {
            Directory.CreateDirectory(Path);
            var file = new LocalFile(System.IO.Path.Combine(Path, name));
            if (!File.Exists(file.Path))
                File.WriteAllBytes(file.Path, new byte[0]);
            return Task.FromResult<IFile>(file);
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
