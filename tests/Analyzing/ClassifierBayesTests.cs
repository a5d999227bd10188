using System;
using System.IO;
using System.Reflection;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing.Mathematics;

namespace Tests.Analyzing
{
    /// <summary>
    /// The Bayes pixel classifier (internal, reached by reflection): a trained classifier saved to
    /// XML and loaded again classifies as it did before.
    /// </summary>
    public class ClassifierBayesTests
    {
        private static readonly Assembly Library = typeof(MyMatrix).Assembly;

        [Fact]
        public void ASavedClassifierClassifiesAlikeWhenLoaded()
        {
            // One feature. Class 0: -10, -5, 0, 5, 10 (mean 0, variance 50); class 1: 9, 10, 11
            // (mean 10, variance 2/3).
            object samples = Activator.CreateInstance(Library.GetType("Zenlelio.Micro.Analyzing.Classify.LearnSamples", true));
            Call(samples, "Initialize", 1);
            Call(samples, "AddClass", "wide", 1);
            Call(samples, "AddClass", "narrow", 2);
            var matrices = (MyMatrixCollection)samples.GetType().GetProperty("Matrices").GetValue(samples);
            foreach (double value in new[] { -10.0, -5.0, 0.0, 5.0, 10.0 })
            {
                matrices[0].AddRow()[0] = value;
            }

            foreach (double value in new[] { 9.0, 10.0, 11.0 })
            {
                matrices[1].AddRow()[0] = value;
            }

            Type bayesType = Library.GetType("Zenlelio.Micro.Analyzing.Classify.ClassifierBayes", true);
            object trained = Activator.CreateInstance(bayesType, true);
            Assert.Equal(0, Call(trained, "Learn", samples, 0));

            string file = Path.Combine(Path.GetTempPath(), "ClassifierBayesTests.Classifier.xml");
            ((IXPersistable)trained).SaveToXmlFile("Classifier", file);
            var loaded = (IXPersistable)Activator.CreateInstance(bayesType, true);
            loaded.LoadFromXmlFile(file);

            // Scores are ln(variance) + (x - mean)^2 / variance: 4 goes to class 0 (4.23 against
            // 53.6), 8.5 to class 1 (5.36 against 2.97), which the log terms decide.
            foreach (object classifier in new[] { trained, loaded })
            {
                Assert.Equal(0, Call(classifier, "Classify", new[] { 4.0 }));
                Assert.Equal(1, Call(classifier, "Classify", new[] { 8.5 }));
            }
        }

        private static object Call(object target, string name, params object[] args)
        {
            Type[] types = Array.ConvertAll(args, a => a.GetType());
            return target.GetType().GetMethod(name, types).Invoke(target, args);
        }
    }
}
