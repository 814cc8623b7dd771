/*
 * Runs one task from the command line and prints either the result text of StringLoop or the
 * true/false outcome of FileLoop.
 */
using System;
using System.IO;
using ScaleWebService;

namespace CommandAgentConsole
{
    /// <summary>
    /// 控制台入口：一个参数按字符串执行任务文件，两三个参数按文件执行
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: CommandAgentConsole <task file> | <input file> <output file> [true|false]");
                return;
            }
            if (args.Length == 1)
            {
                Console.WriteLine(new StringLoop().ExecuteInString(File.ReadAllText(args[0])));
                return;
            }
            // With two arguments the synch flag is true. A third is read by Convert.ToBoolean,
            // which accepts only "true" or "false" in any case and throws FormatException
            // otherwise. Any further arguments are ignored.
            Console.WriteLine(new FileLoop().ExecuteInFile(args[0], args[1], args.Length < 3 || Convert.ToBoolean(args[2])));
        }
    }
}
