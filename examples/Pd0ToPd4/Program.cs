/*
 * Converts the PD0 ensemble file named by the first argument to PD4 and prints it as
 * dash-separated hex; with no argument it prints usage and returns 1.
 */
using System;
using System.IO;
using DVLFormat;

namespace Pd0ToPd4
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Pd0ToPd4 ensemble.pd0");
                return 1;
            }
            byte[] pd4 = ConvertBuffer.ConvertPD0ToPD4(File.ReadAllBytes(args[0]));
            Console.WriteLine(BitConverter.ToString(pd4));
            return 0;
        }
    }
}
