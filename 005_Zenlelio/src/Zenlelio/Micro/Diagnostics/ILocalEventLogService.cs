using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Diagnostics;

/// <summary>
/// Interface of a service that handles local logging and user warnings.
/// </summary>
public interface ILocalEventLogService : IService
{
    /// <summary>
    /// Called when a log entry has been added to <see cref="Items"/>.
    /// </summary>
    event EventHandler<EventArgs<LogEventArgs>> WeakLogEvent;

    /// <summary>
    /// Called when the user information items are changed.
    /// </summary>
    event EventHandler<EventArgs<UserInformation>> UserInformationItemsChanged;

    /// <summary>
    /// Called when the user info service receives a message.
    /// </summary>
    event EventHandler<UserInfoEventArgs> UserInfoOccurred;

    /// <summary>
    /// Occurs when the blocking user info state changes.
    /// </summary>
    event EventHandler<DisplayBlockingChangedEventArgs> BlockingMessageEvent;

    /// <summary>
    /// Gets a list with the latest messages.
    /// </summary>
    IReadOnlyList<LocalEventLogEntry> Items { get; }

    /// <summary>
    /// Gets the list with user information items.
    /// </summary>
    IReadOnlyList<UserInformation> UserInformationItems { get; }

    /// <summary>
    /// Gets the user warning service.
    /// </summary>
    IMessageService UserWarningService { [return: NotNull] get; }

    /// <summary>
    /// Gets the user info service.
    /// </summary>
    IMessageService UserInfoService { [return: NotNull] get; }

    /// <summary>
    /// Add listener to singleton trace to ensure all data written there to be logged using log4net.
    /// </summary>
    /// <remarks>Use carefully because it may create a cycle if not configured correctly.</remarks>
    bool RedirectTracer { get; set; }

    /// <summary>
    /// Adds the specified user information to the user information list.
    /// </summary>
    /// <param name="userInfo">The user information.</param>
    void Add(UserInformation userInfo);

    /// <summary>
    /// Logs a debug message.
    /// </summary>
    /// <param name="eventType">The traced event type.</param>
    /// <param name="text">The message text.</param>
    /// <param name="parameters">A list of parameters that should be added to the message or <see langword="null"/>.</param>
    /// <param name="exception">The linked exception or <see langword="null"/>.</param>
    /// <param name="log4Net">Weather to log to the file or not.</param>
    void Add(LocalEventType eventType, string text, object[]? parameters, Exception? exception, bool log4Net);

    /// <summary>
    /// Removes the specified user information from the list by ID.
    /// </summary>
    /// <param name="userInfo">The user information item.</param>
    void Remove(UserInformation userInfo);

    /// <summary>
    /// Removes the specified user information from the list by ID.
    /// </summary>
    /// <param name="entry">Item to remove from list.</param>
    void Remove(LocalEventLogEntry entry);

    /// <summary>
    /// Gets the last entry that is not trace.
    /// </summary>
    /// <returns>The last entry that is not trace or null.</returns>
    LocalEventLogEntry GetLastEntry();
}

/// <summary>
/// Provides an interface to message services used in <see cref="ILocalEventLogService"/>.
/// </summary>
public interface IMessageService
{
    /// <summary>
    /// Emits a message.
    /// </summary>
    void Emit(string localizedMessage);
}
