/*
 * Decides whether an image can be exported in one step, and if so starts the export. The export is
 * a movie when there is no scene (S) dimension but T or Z has more than one plane, and a set of
 * single files otherwise. Both exports run through the same decorated generalized function, which
 * shows up in the job manager, locks the documents, keeps a local event log and uses the default
 * error handler.
 */
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    class QuickExportCommand
    {
        public static bool QuickExportCommandCanExecute(ImageDocument imgDoc)
        {
            if (imgDoc == null)
                return false;

            // The first allowed case is an image whose V, B and S dimensions are each absent or
            // have size 1 or less.
            if (!imgDoc.Bounds.ValidV || imgDoc.Bounds.SizeV <= 1)       // Image not containing V-dimension or V with size 1
            {
                if (!imgDoc.Bounds.ValidB || imgDoc.Bounds.SizeB <= 1)   // Image not containing B-dimension or B with size 1
                {
                    if (!imgDoc.Bounds.ValidS || imgDoc.Bounds.SizeS <= 1)   // Image not containing S-dimension or S with size 1
                        return true;
                } 
            }

            // The second allowed case is an image with more than one S position, where Z, T, C, V
            // and B are each absent or exactly 1. For example, S=4 with T=10 is rejected.
            if (imgDoc.Bounds.ValidS && imgDoc.Bounds.SizeS > 1)
            {
                if (!imgDoc.Bounds.ValidZ || imgDoc.Bounds.SizeZ == 1)
                {
                    if (!imgDoc.Bounds.ValidT || imgDoc.Bounds.SizeT == 1)
                    {
                        if (!imgDoc.Bounds.ValidC || imgDoc.Bounds.SizeC == 1)
                        {
                            if (!imgDoc.Bounds.ValidV || imgDoc.Bounds.SizeV == 1)
                            {
                                if (!imgDoc.Bounds.ValidB || imgDoc.Bounds.SizeB == 1)
                                    return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public static void DoQuickExport(ImageDocument imgDoc)
        {
            if (imgDoc == null)
                return;

            if (QuickExportCommandCanExecute(imgDoc))
            {
                // No S dimension, but T or Z? -> Export as movie
                if ((!imgDoc.Bounds.ValidS || imgDoc.Bounds.SizeS <= 1) && ((imgDoc.Bounds.ValidT && imgDoc.Bounds.SizeT > 1) || (imgDoc.Bounds.ValidZ && imgDoc.Bounds.SizeZ > 1)))
                {
                    // The prefix is the document name with its last extension removed. Any
                    // directory part in Name is kept.
                    MovieExport mExp = new MovieExport { Input = imgDoc };

                    // Add file name
                    string filename = imgDoc.Name;
                    var n = filename.LastIndexOf('.');
                    if (n > 0)
                        filename = filename.Substring(0, n);

                    mExp.MovieExportSettings.Prefix = filename;

                    var decoratedFunction = CreateDecoratedFunction(mExp);
                    decoratedFunction.ExecuteAsync();
                }

                else
                {
                    // Otherwise -> Save each plane separately
                    SingleFileExport singleFileExport = new SingleFileExport { Input = imgDoc };
                    // The single-file export gets a LimitWidthOrHeight of 10000 and no prefix.
                    singleFileExport.FileExportSettings.LimitWidthOrHeight = 10000;
                    
                    var decoratedFunction = CreateDecoratedFunction(singleFileExport);
                    decoratedFunction.ExecuteAsync();
                }
            }
        }

        private static GeneralizedFunction CreateDecoratedFunction(FunctionBase function)
        {
            // Both export paths share this chain, so a change here affects both the movie export
            // and the single-file export.
            var generalizedFunctionBuilder = new GeneralizedFunctionBuilder(function)
                .WithShowInJobManager()
                .WithLockedDocuments()
                .WithLocalEventLog();

            var decoratedFunction = generalizedFunctionBuilder
                .WithDefaultErrorHandler()
                .GetFunction();

            return decoratedFunction;
        }
    }
}
