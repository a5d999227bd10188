using System.Windows;

namespace Zenlelio.Micro.Controls
{
}
