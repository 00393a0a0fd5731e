// Stand-in for Tao.Cg's Cg (NVIDIA's Cg runtime), which can't be had here: only the members
// Fenlefen's Studio renderers call. Contexts and programs are handles; a program keeps its source
// and finds its parameters by name in it, but nothing is compiled or run on the GPU.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Tao.Cg
{
	/// <summary>
	/// Cg contexts, programs and parameters.
	/// </summary>
	public static class Cg
	{
		/// <summary>Program type: the program is given as source text.</summary>
		public const int CG_SOURCE = 4112;

		/// <summary>No error has occurred.</summary>
		public const int CG_NO_ERROR = 0;

		/// <summary>The compiler reported an error.</summary>
		public const int CG_COMPILER_ERROR = 1;

		private const int CG_INVALID_PARAMETER_ERROR = 2;

		private static readonly Dictionary<IntPtr, List<IntPtr>> contexts = new Dictionary<IntPtr, List<IntPtr>>();
		private static readonly Dictionary<IntPtr, string> programs = new Dictionary<IntPtr, string>();
		private static readonly Dictionary<string, IntPtr> parameters = new Dictionary<string, IntPtr>();
		private static long lastHandle;
		private static int error = CG_NO_ERROR;

		/// <summary>
		/// Creates a context.
		/// </summary>
		public static IntPtr cgCreateContext()
		{
			IntPtr context = NewHandle();
			contexts[context] = new List<IntPtr>();
			return context;
		}

		/// <summary>
		/// Destroys a context and the programs created in it.
		/// </summary>
		public static void cgDestroyContext(IntPtr context)
		{
			List<IntPtr> owned;
			if (!contexts.TryGetValue(context, out owned))
				return;
			foreach (IntPtr program in owned)
				programs.Remove(program);
			contexts.Remove(context);
		}

		/// <summary>
		/// Returns the last error and clears it.
		/// </summary>
		public static int cgGetError()
		{
			int last = error;
			error = CG_NO_ERROR;
			return last;
		}

		/// <summary>
		/// Describes an error code.
		/// </summary>
		public static string cgGetErrorString(int error)
		{
			switch (error)
			{
				case CG_NO_ERROR:
					return "No error has occurred.";
				case CG_COMPILER_ERROR:
					return "The compile returned an error.";
				case CG_INVALID_PARAMETER_ERROR:
					return "The parameter used is invalid.";
				default:
					return "Unknown error.";
			}
		}

		/// <summary>
		/// The compiler's last listing; nothing is compiled here, so there is none (null).
		/// </summary>
		public static string cgGetLastListing(IntPtr context)
		{
			return null;
		}

		/// <summary>
		/// Creates a program in the context, keeping its source. Profile, entry and arguments are
		/// accepted as given.
		/// </summary>
		/// <returns>The program handle, or zero (with an error) for an unknown context.</returns>
		public static IntPtr cgCreateProgram(IntPtr context, int programType, string source, int profile, string entry, string[] args)
		{
			List<IntPtr> owned;
			if (!contexts.TryGetValue(context, out owned) || source == null)
			{
				error = CG_INVALID_PARAMETER_ERROR;
				return IntPtr.Zero;
			}
			IntPtr program = NewHandle();
			programs[program] = source;
			owned.Add(program);
			return program;
		}

		/// <summary>
		/// Finds a parameter declared at the top level of the program's source: a global (e.g.
		/// a uniform) or a parameter of a function, e.g. the entry function.
		/// </summary>
		/// <returns>The same handle for each call with that name, or zero (with an error) if the
		/// source declares no such parameter.</returns>
		public static IntPtr cgGetNamedParameter(IntPtr program, string name)
		{
			string source;
			if (name == null || !programs.TryGetValue(program, out source) || !IsDeclared(source, name))
			{
				error = CG_INVALID_PARAMETER_ERROR;
				return IntPtr.Zero;
			}
			string key = program.ToInt64() + ":" + name;
			IntPtr parameter;
			if (!parameters.TryGetValue(key, out parameter))
			{
				parameter = NewHandle();
				parameters[key] = parameter;
			}
			return parameter;
		}

		/// <summary>
		/// True if a declaration "type name" followed by , ) : ; = or [ lies outside every
		/// function body and struct in the source (comments ignored).
		/// </summary>
		private static bool IsDeclared(string source, string name)
		{
			string code = Regex.Replace(source, @"//[^\n]*|/\*.*?\*/", " ", RegexOptions.Singleline);
			Regex declaration = new Regex(@"\b[A-Za-z_]\w*\s+" + Regex.Escape(name) + @"\s*[,):;=\[]");
			foreach (Match match in declaration.Matches(code))
			{
				int depth = 0;
				for (int i = 0; i < match.Index; i++)
				{
					if (code[i] == '{')
						depth++;
					else if (code[i] == '}')
						depth--;
				}
				if (depth == 0)
					return true;
			}
			return false;
		}

		private static IntPtr NewHandle()
		{
			lastHandle++;
			return new IntPtr(lastHandle);
		}
	}
}
