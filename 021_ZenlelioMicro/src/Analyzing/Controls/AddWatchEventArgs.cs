/*
 * Carries a watch expression string through an event; the constructor stores it as given, and the
 * property stays writable.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// 监视器输入参数类
    /// </summary>
    public class AddWatchEventArgs:EventArgs
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public AddWatchEventArgs(string expression)
        {
            this.Expression = expression;
        }

        #region Property

        public string Expression { get; set; }

        #endregion
    }
}
