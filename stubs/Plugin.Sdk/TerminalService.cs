// Stand-in for the maker's terminal service (TerminalService.Sdk): each terminal's configuration files, kept here in
// one folder per terminal id under the temporary folder.
using System;
using System.IO;
using TerminalService.Sdk.Interfaces;

namespace TerminalService.Sdk.Interfaces
{
    public interface ITerminalService
    {
        /// <returns>The file's text, or null where there is none.</returns>
        string ReadConfigFile(Guid terminalId, string fileName);

        void WriteConfigFile(Guid terminalId, string fileName, string content);
    }
}

namespace TerminalService.Sdk
{
    public sealed class FileTerminalService : ITerminalService
    {
        public string ReadConfigFile(Guid terminalId, string fileName)
        {
            var path = PathOf(terminalId, fileName);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void WriteConfigFile(Guid terminalId, string fileName, string content)
        {
            var path = PathOf(terminalId, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        private static string PathOf(Guid terminalId, string fileName)
        {
            return Path.Combine(Path.GetTempPath(), "terminal-service", terminalId.ToString(), fileName);
        }
    }
}
