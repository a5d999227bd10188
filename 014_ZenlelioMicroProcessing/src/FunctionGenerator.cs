/*
 * Produces the Output image by handing an accessor for it to a GeneratorExecuter;
 * GeneratingFunction maps subset bounds to a FunctionGeneratorPrimitive. Progress comes from the
 * executer while one exists. The executer is disposed and cleared after each execution, and
 * disposed again when the function is disposed.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
   [Function("FunctionGenerator")]
   [ImageProcessing(0, 1, AffectedImageParts.All)]
   public sealed class FunctionGenerator : Zenlelio.Micro.FunctionBase
   {
      [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
      public Func<SubsetBounds, FunctionGeneratorPrimitive> GeneratingFunction
      {
         get;
         set;
      }

      [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
      public CyriTix.IImage Output
      {
         get;
         set;
      }

      public override Zenlelio.Micro.ProgressInfo GetProgressInfo()
      {
         ProgressInfo progress = base.GetProgressInfo();

         // Reading the field once into a local means that a clear by PostExecuteOverride between
         // the null check and the call cannot cause a null dereference.
         var e = executer;
         if (e != null)
            return ProgressInfo.GetProgressInfo((int)e.GetProgress(), progress);

         return progress;
      }

      private GeneratorExecuter executer;

      protected override void PreExecuteOverride()
      {
         executer = new GeneratorExecuter(GeneratingFunction, () => { if (CancellationPending) throw new OperationCanceledException(); });
      }

      protected override void ExecuteCore()
      {
         executer.Execute(Output.CreateAccessor());
      }

      protected override void PostExecuteOverride()
      {
         if (executer != null)
            executer.Dispose();
         executer = null;
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && executer != null)
            executer.Dispose();
         base.Dispose(disposing);
      }
   }
}
