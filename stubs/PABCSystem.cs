// Stand-in for the PABCSystem, PABCExtensions and __RedirectIOMode units of the Pascal runtime that
// Program.cs was compiled against: only the members Program.cs calls, written from those calls.
using System;
using System.Collections.Generic;

namespace PABCSystem
{
    public static class PABCSystem
    {
        public static Dictionary<string, object> __CONFIG__ = new Dictionary<string, object>();
        static readonly System.Random random = new System.Random();

        // A number from 0 to n - 1.
        public static int Random(int n) => random.Next(n);

        // Ends the program at once.
        public static void Halt() => Environment.Exit(0);

        public static void __InitModule__() { }
        public static void __FinalizeModule__() { }
    }
}

namespace PABCExtensions
{
    public static class PABCExtensions
    {
        public static void __InitModule__() { }
    }
}

namespace __RedirectIOMode
{
    public static class __RedirectIOMode
    {
        public static void __InitModule__() { }
    }
}
