/*
 * Holds process-wide, lazily created caches shared by the analyzer. These are one expression
 * compiler, compiled expression processors keyed by string, and measurement and image-processing
 * assemblies keyed by string. Each accessor creates its object on first use, so callers never see
 * null.
 */
using System.Collections.Generic;
using System.Reflection;
using Zenlelio.Micro.Analyzing.Expression;

namespace Zenlelio.Micro.Analyzing {
  /// <summary>
  /// Wraps an assembly for the AssembliesMeas cache.
  /// </summary>
  internal class AssemblyMeas {
    public AssemblyMeas(Assembly assembly) {
      Assembly = assembly;
    }

    public Assembly Assembly { get; set; }
  }

  /// <summary>
  /// Pairs an assembly with its ProcessorIpVariableFlags for the AssembliesIp and AssembliesIpReg
  /// caches.
  /// </summary>
  internal class AssemblyIp {
    public AssemblyIp(Assembly assembly, ProcessorIpVariableFlags variableFlags) {
      Assembly = assembly;
      VariableFlags = variableFlags;
    }

    public Assembly Assembly { get; set; }
    public ProcessorIpVariableFlags VariableFlags { get; set; }
  }


  internal static class AnalyzerGlobals {

    private static ExpressionCompiler expressionCompiler;

    public static ExpressionCompiler ExpressionCompiler {
      get {
        if (expressionCompiler == null)
          expressionCompiler = new ExpressionCompiler();
        return expressionCompiler;
    }
    }

    private static Dictionary<string, IExpressionProcessor> compiledProcessors;
    private static Dictionary<string, Analyzing.Expression.MeasureProcessorGe> compiledProcessorsGe;

    private static Dictionary<string, AssemblyMeas> assembliesMeas;
    private static Dictionary<string, AssemblyIp> assembliesIp;
    private static Dictionary<string, AssemblyIp> assembliesIpReg;


    internal static Dictionary<string, IExpressionProcessor> CompiledProcessors {
      get {
        if (compiledProcessors == null)
          compiledProcessors = new Dictionary<string, IExpressionProcessor>();
        return compiledProcessors;
      }
    }

    public static Dictionary<string, AssemblyMeas> AssembliesMeas {
      get {
        if (assembliesMeas == null)
          assembliesMeas = new Dictionary<string, AssemblyMeas>();
        return assembliesMeas;
      }
    }

    public static Dictionary<string, AssemblyIp> AssembliesIp {
      get {
        if (assembliesIp == null)
          assembliesIp = new Dictionary<string, AssemblyIp>();
        return assembliesIp;
      }
    }

    internal static Dictionary<string, AssemblyIp> AssembliesIpReg {
      get {
        if (assembliesIpReg == null)
          assembliesIpReg = new Dictionary<string, AssemblyIp>();
        return assembliesIpReg;
      }
    }

    internal static Dictionary<string, MeasureProcessorGe> CompiledProcessorsGe {
      get {
        if (compiledProcessorsGe == null)
          compiledProcessorsGe = new Dictionary<string, MeasureProcessorGe>();
        return compiledProcessorsGe;
      }
    }

    /// <summary>
    /// Clears only the two compiled-processor caches, and only when they already exist. The
    /// compiler and the assembly dictionaries keep their contents. Later lookups in the cleared
    /// caches find nothing until they are filled again.
    /// </summary>
    internal static void ResetCompiledProcessors() {
      if (compiledProcessors != null)
        compiledProcessors.Clear();
      if (compiledProcessorsGe != null)
        compiledProcessorsGe.Clear();
      }
    }
  }
