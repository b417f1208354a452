using jalneLin.Filing.CommonLayer.Core.Extensions;
using jalneLin.Filing.CommonLayer.Core.Utility;

namespace jalneLin.Filing.CommonLayer.Core.Console;

public class IO
{
    /// <summary>
    /// The source of the path: a literal path, an app setting key, or console input.
    /// </summary>
    public enum FilesOrigins
    {
        FromPath,
        FromConfig,
        FromInput
    }

    /// <summary>
    /// Gets the IO files based on a filder origin
    /// </summary>
    /// <param name="path">The path or the config key or null</param>
    /// <param name="fileOrigin">The file origin</param>
    /// <param name="searchPattern">The search pattern to use</param>
    /// <param name="searchOption">The search option</param>
    public static IEnumerable<FileInfo> GetFiles(string? path = null, FilesOrigins fileOrigin = FilesOrigins.FromInput, string searchPattern = "*.*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
    {
        DirectoryInfo? dirResult = null;

        switch (fileOrigin)
        {
            case FilesOrigins.FromPath:
                // FromPath takes the path exactly as given and never prompts.
                dirResult = new DirectoryInfo(path);
                break;
            case FilesOrigins.FromConfig:
                var configValue = Config.Instance.GetAppSetting(path);
                // With FromConfig, path holds the setting key, and it is replaced by the setting's
                // value.
                if (configValue.IsNullOrEmpty()) throw new Exception("The app config key [" + path + "] does not exist.");
                path = configValue;
                break;
            case FilesOrigins.FromInput:
                // The console prompt appears only when no path was passed in.
                if (path.IsNullOrEmpty())
                {
                    System.Console.Write("Enter a valid path: ");
                    path = System.Console.ReadLine();
                }
                break;
        }

        // dirResult is null here for the FromConfig and FromInput cases.
        if (dirResult == null)
        {
            dirResult = new DirectoryInfo(path);
        }

        // If the user declines to create the folder, no files are returned.
        if (!dirResult.Exists)
        {
            System.Console.Write("The path does not exist. Do you want to create it? (y/n) ");
            if (System.Console.ReadKey().Key == ConsoleKey.Y)
            {
                dirResult.Create();
            }
            else
            {
                return Enumerable.Empty<FileInfo>();
            }
        }

        return dirResult.GetFiles(searchPattern, searchOption);
    }

    /// <summary>
    /// Gets an IO file based on a file origin
    /// </summary>
    /// <param name="path">The path or the config key or null</param>
    /// <param name="fileName">The file name or null</param>
    /// <param name="fileOrigin">The file origin</param>
    /// <param name="forOutput"> Determines if the file is for an output and should throw exception if not exists when FromPath or FromInput</param>
    /// <returns>The IO file</returns>
    public static FileInfo GetFile(string path, string fileName, FilesOrigins fileOrigin = FilesOrigins.FromInput, bool forOutput = true)
    {
        FileInfo? fileResult = null;
        switch (fileOrigin)
        {
            // FromPath has no case here, so path and fileName are used as given.
            case FilesOrigins.FromConfig:
                var configValue = Config.Instance.GetAppSetting(path);
                if (configValue.IsNullOrEmpty()) throw new Exception("The app config key [" + path + "] does not exist.");
                path = configValue;
                break;
            case FilesOrigins.FromInput:
                if (path.IsNullOrEmpty())
                {
                    System.Console.Write("Enter a valid path: ");
                    path = System.Console.ReadLine();
                }
                if (fileName.IsNullOrEmpty())
                {
                    System.Console.Write("Enter a valid file name: ");
                    fileName = System.Console.ReadLine();
                }
                break;
        }

        fileResult = new FileInfo(System.IO.Path.Combine(path, fileName));
        // The user is asked before the parent folder is created.
        if (!fileResult.Directory.Exists)
        {
            System.Console.Write("The path does not exist. Do you want to create it? (y/n) ");
            if (System.Console.ReadKey().Key == ConsoleKey.Y)
            {
                fileResult.Directory.Create();
            }
        }
        // Refresh is needed so that Exists reflects the disk after any folder creation.
        fileResult.Refresh();
        // Only input files (forOutput false) must already exist. Output files may be missing.
        if (!forOutput && !fileResult.Exists) throw new Exception("The file [" + fileResult.FullName + " does not exist.");

        return fileResult;
    }
}
