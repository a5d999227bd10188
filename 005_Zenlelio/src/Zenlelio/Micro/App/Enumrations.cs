using System;
using System.Windows;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.App
{
    /// <summary>
    /// 创建活动工作区的方法定义.
    /// </summary>
    public enum AcquisitionMode
    {
        /// <summary>
        /// 选中 AIM - Acquisition in Multichannel Mode:
        /// <example>
        /// 允许针对 AIM 的附加采集控制
        /// 设置坐标点/坐标结构;
        /// 通道定义/重新标记;
        /// 游标定义/重新标记;
        /// 控制时间定义模式;
        /// 控制采集进度窗口;
        /// </example>
        /// </summary>
        AIM = 0,
        /// <summary>
        /// 选中 AxioVision:
        /// <example>
        /// 允许针对 AxioVision 的附加采集控制
        /// 激活通道对话框，允许更改通道的名称，但不能对游标进行更改;
        /// 控制采集进度窗口;
        /// </example>
        /// </summary>
        AxioVision
      
    }

    /// <summary>
    /// 定义文件系统访问路径.
    /// 基于 <see cref="Environment.SpecialFolder"/>.
    /// </summary>
    public enum SpecialFolderId
    {
        /// <summary>
        /// <see cref="Environment.SpecialFolder">
        /// 主程序文件夹 (../UI/ZisAsenti)，对应：<see cref="System.Environment.SpecialFolder"/> 
        /// 枚举类型 <c>MyProgramFiles</c> ,
        /// 这些文件夹的根是分配给 ZisAsenti 的。  
        /// <para>
        /// 此文件夹内的文件位于 "C:\Program Files [x86] \Zenlelio\Product\Ui\#lang#"，具有以下文件夹
        /// e.g.:
        /// "bin"，该文件夹中必须始终存在机密可执行文件（exe 文件）。
        /// "Config", 它包含配置字符串和默认设置
        /// "Script", 
        /// "txt",
        /// "UI"
        /// </para>
        /// </see>
        /// </summary>
        Program = 1,
        /// <summary>
        /// 默认区域对应的主程序文件夹。  
        /// 选择默认区域对应的主程序文件夹:
        /// <see cref="Environment.SpecialFolder"/> 
        /// "ZisAsenti/#lang#"
        /// </summary>
        ProgramDefaultLocale = 2,
        /// <summary>
        /// 指向与主程序样式相关的活动区域文件夹:
        /// <see cref="Environment.SpecialFolder"/> 
        /// "ZisAsenti/#lang#"
        /// </summary>
        ProgramActiveLocale = 3,
        /// <summary>
        /// 选中显示应用程序的可执行文件的目录。
        /// </summary>
        ProgramTemplates = 4,
        /// <summary>
        /// <see cref="Environment.SpecialFolder">人</see>选中图像的路径。   
        /// <see cref="System.Environment.SpecialFolder">枚举</see>类型 <c>MyPictures</c> 
        /// </summary>
        Images = 5,
        /// <summary>
        /// <see cref="Environment.SpecialFolder">人</see> 指定文档的路径，   
        /// <see cref="System.Environment.SpecialFolder">枚举</see>类型 <c>MyDocuments</c>
        /// </summary>
        Documents = 6,
        /// <summary>
        /// <see cref="Environment.SpecialFolder">人</see> 指定存储应用程序特定数据的路径，   
        /// <see cref="System.Environment.SpecialFolder">枚举</see>类型 <c>ApplicationData</c>
        /// </summary>
        ApplicationData = 7,
        /// <summary>
        /// 选定用户配置文件设置的路径<see cref="Environment.SpecialFolder">人</see> 
        /// 模板文件夹设置的路径，默认情况下位于以下 Windows 7 / Vista 目录中：
        /// <see cref="System.Environment.SpecialFolder">枚举</see>类型 
        /// <c>Documents and Settings\&lt;user name&gt;\&lt;application data&gt;</c>
        /// </summary>
        ApplicationDataTemplates = 8,
        /// <summary>
        /// 选定用户配置文件设置的路径<see cref="Environment.SpecialFolder">人</see>
        /// 配置文件的路径，地址为：
        /// <see cref="System.Environment.SpecialFolder">枚举</see>类型 
        /// <c>Documents and Settings\&lt;user name&gt;\&lt;application data&gt;</c>
        /// </summary>
        ApplicationDataProfiles = 9,
        /// <summary>
        /// 指向用户配置文件设置的路径<see cref="Environment.SpecialFolder">人</see>
        /// 指向当前活动配置文件设置的路径，其中设置的路径尤其存储在<see cref="System.Environment.SpecialFolder">枚举</see> 类型 
        /// <c>Documents and Settings\&lt;user name&gt;\&lt;application data&gt;</c>
        /// </summary>
        ApplicationDataActiveProfile = 10,
        /// <summary>
        /// <see cref="Environment.SpecialFolder">人</see> 指向主文件夹。 所有依赖语言的文件都存储在以下位置：
        /// <see cref="System.Environment.SpecialFolder">枚举</see>类型 <c>ProgramFiles</c> 
        /// 对于Windows 7 / Vista, 这些文件存储在下面的文件夹中<c>C:\Program Files [x86]</c> 
        /// </summary>
        SystemResources = 11,
        /// <summary>
        /// 默认区域的系统资源文件夹。  
        /// 选择默认区域的系统资源文件夹:
        /// <see cref="Environment.SpecialFolder"/> 
        /// </summary>
        SystemDefaultLocale = 12,
        /// <summary>
        /// 指向应用程序本地路径的系统资源文件夹。
        /// 比如：简体中文
        /// zh-CN
        /// </summary>
        SystemActiveLocale = 13,
        /// <summary>
        /// 用户共享模板的文件夹。
        /// </summary>
        UserTemplates = 14,
        /// <summary>
        /// 用户组的默认存储位置。
        /// </summary>
        UserData = 15,
        /// <summary>
        /// 模板工作组的默认存储位置。
        /// </summary>
        WorkgroupTemplates = 16,
        /// <summary>
        /// 工作组默认存储位置。
        /// </summary>
        WorkgroupData = 17,
        /// <summary>
        /// 用于存储应用程序可执行文件以及特定于区域设置的文件（语言相关）的目录
        /// </summary>
        ProgramData = 18,
        /// <summary>
        /// 存储首选地区的程序文件夹
        /// </summary>
        ProgramNeutralLocale = 19,
        /// <summary>
        /// 访问程序的主要数据库文件
        /// </summary>
        SystemNeutralLocale = 20,
        /// <summary>
        /// 指向主文件夹（“…/ZisAsenti/pub/xt.project/<current version>/<current locale id >/”）.
        /// </summary>
        System = 21,
        /// <summary>
        /// 用于存储特定于本地语言的文件的目录。
        /// </summary>
        SystemData = 22,
        /// <summary>
        /// 系统模块的共享模板文件夹。
        /// </summary>
        SystemTemplates = 23,
        ApplicationExecutingDirectory = 24,
        Personal = 25,
        Pictures = 26,
        Plugins = 27,
        Data = 28,
        Templates = 29,
        SystemExecutingDirectory = 30,
        SystemPlugins = 31,
        SystemSystem = 32,
        AllUserDocumentsData = 33,
        AllUserDocumentsTemplates = 34,
        DocumentsData = 35,
        DocumentsTemplates = 36,
        Macro = 37,
        ProjectTemplates = 38
    }
}
