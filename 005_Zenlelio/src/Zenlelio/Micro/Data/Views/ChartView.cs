/*
 * Declares two enums with explicit values zero and one: data source by rows or columns, and a 2D
 * plot as line or bar chart.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Data.Views
{
    public enum DataSourceType
    {
        dataSourceRows = 0,
        dataSourceColumns = 1
    }

    public enum Plot2DType
    {
        plot2DLine = 0,
        plot2DBarchart = 1
    }
}
