/*
 * Connects .NET code to a COM image-viewer component: the sink helper receives the component's six
 * notifications, the event provider links .NET event handlers to them, and the coclass
 * declarations expose the component's methods. Adding a handler to the event provider looks up the
 * component's connection point on first use, then creates one sink helper per handler and
 * registers it with Advise, keeping the returned cookie. When the component raises a notification,
 * it calls the matching method on every registered sink, and only a sink holding that event's
 * delegate forwards the call. Removing the last handler unregisters it, releases the connection
 * point and drops the sink list, so a later add starts again from the lookup. The coclasses
 * declare no bodies: the runtime routes each call to the COM object, matched by its DispId.
 */
namespace AimImageViewer40
{
   using System;
   using System.Collections;
   using System.Runtime.CompilerServices;
   using System.Runtime.InteropServices;
   using System.Runtime.InteropServices.ComTypes;
   using System.Reflection;
   
   //
   // Sink helper class: _IAimImageViewerContextEvents_SinkHelper
   //
   [TypeLibType(TypeLibTypeFlags.FHidden)]
   [ClassInterface(ClassInterfaceType.None)]
   public sealed class _IAimImageViewerContextEvents_SinkHelper : _IAimImageViewerContextEvents 
   {
      
      /// <summary>
      /// Cookie returned by IConnectionPoint.Advise for this sink; it stays 0 until the provider's
      /// add accessor stores it, and remove passes it back to Unadvise to disconnect exactly this
      /// sink.
      /// </summary>
      public int m_dwCookie;
      
      /// <summary>
      /// One delegate field per event, but each sink is created for a single handler, so the add
      /// accessor fills only one of these six fields and the other five stay null for the sink's
      /// lifetime.
      /// </summary>
      public AimImageViewer40._IAimImageViewerContextEvents_AcquisitionLineChangedEventHandler m_AcquisitionLineChangedDelegate;
      
      public AimImageViewer40._IAimImageViewerContextEvents_AcquisitionPointChangedEventHandler m_AcquisitionPointChangedDelegate;
      
      public AimImageViewer40._IAimImageViewerContextEvents_RangeSelectChangedEventHandler m_RangeSelectChangedDelegate;
      
      public AimImageViewer40._IAimImageViewerContextEvents_CropEventHandler m_CropDelegate;
      
      public AimImageViewer40._IAimImageViewerContextEvents_ReuseEventHandler m_ReuseDelegate;
      
      public AimImageViewer40._IAimImageViewerContextEvents_OverlayDeleteEventHandler m_OverlayDeleteDelegate;
      
      /// <summary>
      /// Called by the COM source on every advised sink when it raises this notification; the null
      /// check lets a sink that was created for a different event ignore the call instead of
      /// throwing.
      /// </summary>
      public void AcquisitionLineChanged()
      {
         if ((this.m_AcquisitionLineChangedDelegate != null))
         {
            this.m_AcquisitionLineChangedDelegate();
         }
      }
      
      /// <summary>
      /// Same forwarding as above: only a sink whose AcquisitionPointChanged delegate was set calls
      /// out; every other sink returns without doing anything.
      /// </summary>
      public void AcquisitionPointChanged()
      {
         if ((this.m_AcquisitionPointChangedDelegate != null))
         {
            this.m_AcquisitionPointChangedDelegate();
         }
      }
      
      /// <summary>
      /// Forwards RangeSelectChanged only from the sink that holds that handler.
      /// </summary>
      public void RangeSelectChanged()
      {
         if ((this.m_RangeSelectChangedDelegate != null))
         {
            this.m_RangeSelectChangedDelegate();
         }
      }
      
      /// <summary>
      /// Forwards Crop only from the sink that holds that handler.
      /// </summary>
      public void Crop()
      {
         if ((this.m_CropDelegate != null))
         {
            this.m_CropDelegate();
         }
      }
      
      /// <summary>
      /// Forwards Reuse only from the sink that holds that handler.
      /// </summary>
      public void Reuse()
      {
         if ((this.m_ReuseDelegate != null))
         {
            this.m_ReuseDelegate();
         }
      }
      
      /// <summary>
      /// Forwards OverlayDelete only from the sink that holds that handler; all six methods follow
      /// this pattern, so the event arguments are empty in every case.
      /// </summary>
      public void OverlayDelete()
      {
         if ((this.m_OverlayDeleteDelegate != null))
         {
            this.m_OverlayDeleteDelegate();
         }
      }
      
      /// <summary>
      /// Internal, so only code in this assembly, such as the event provider, creates sinks; every
      /// field starts cleared and the provider fills the cookie and one delegate right after Advise
      /// succeeds.
      /// </summary>
      internal _IAimImageViewerContextEvents_SinkHelper()
      {
         this.m_dwCookie = 0;
         this.m_AcquisitionLineChangedDelegate = null;
         this.m_AcquisitionPointChangedDelegate = null;
         this.m_RangeSelectChangedDelegate = null;
         this.m_CropDelegate = null;
         this.m_ReuseDelegate = null;
         this.m_OverlayDeleteDelegate = null;
      }
   }
   
   //
   // EventProvider class: _IAimImageViewerContextEvents_EventProvider
   //
   internal sealed partial class _IAimImageViewerContextEvents_EventProvider : _IAimImageViewerContextEvents_Event, IDisposable 
   {
      
      /// <summary>
      /// Set once by the constructor; Init asks it for the connection point of the event interface,
      /// and it is never released or cleared here.
      /// </summary>
      private IConnectionPointContainer m_ConnectionPointContainer;
      
      /// <summary>
      /// Holds one sink helper per added handler, in add order; it is null before the first add and
      /// again after the last handler is removed, and remove treats null as "nothing to remove".
      /// </summary>
      private ArrayList m_aEventSinkHelpers;
      
      /// <summary>
      /// Null means "not connected yet": each add accessor checks it and calls Init first, and
      /// removing the last handler sets it back to null after releasing it.
      /// </summary>
      private IConnectionPoint m_ConnectionPoint;
      
      /// <summary>
      /// Lazily connects to the COM source and must run before any Advise; it replaces both the
      /// connection point and the sink list, so it is only called when the connection point is
      /// null.
      /// </summary>
      private void Init()
      {
         IConnectionPoint tmpConnectionPoint = null;
         // The event interface's IID, built from 16 raw bytes in the byte order that the Guid
         // byte-array constructor expects.
         Guid tmpIID = new Guid(new byte[] {
                     76,
                     103,
                     244,
                     187,
                     115,
                     24,
                     147,
                     77,
                     128,
                     198,
                     139,
                     248,
                     162,
                     215,
                     221,
                     220});
         // If the container does not support this interface, the COM call fails and the exception
         // leaves the add accessor before any sink is registered; the finally block still releases
         // the lock.
         this.m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
         this.m_ConnectionPoint = tmpConnectionPoint;
         // A new empty list is created on each Init, so sinks from an earlier connection are never
         // mixed with sinks advised on the new one.
         this.m_aEventSinkHelpers = new System.Collections.ArrayList();
      }
      
      /// <summary>
      /// Each add creates a separate COM connection for one handler; adding the same delegate twice
      /// gives two sinks and two cookies, and the handler then runs twice for each notification.
      /// </summary>
      public event AimImageViewer40._IAimImageViewerContextEvents_AcquisitionLineChangedEventHandler AcquisitionLineChanged
      {
         add
         {
            // Locks on the provider instance so the sink list and the connection point change
            // together; every add and remove accessor of all six events takes the same lock.
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_ConnectionPoint == null))
               {
                  this.Init();
               }
               // A fresh sink per handler lets remove find the handler by delegate equality and
               // unadvise only that one cookie.
               AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = new AimImageViewer40._IAimImageViewerContextEvents_SinkHelper();
               int tmpCookie;
               // Advise runs before the sink is stored, so if it throws, the sink never enters the
               // list and no cookie is left to unadvise.
               this.m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
               tmpSinkHelper.m_dwCookie = tmpCookie;
               // The delegate is assigned after Advise returns, so a notification that arrives in
               // between reaches a sink whose delegate is still null and is dropped by the null
               // check.
               tmpSinkHelper.m_AcquisitionLineChangedDelegate = value;
               this.m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
         // Finds the first sink whose delegate for this event equals the given handler, then
         // unadvises it; a handler that was never added leaves everything unchanged.
         remove
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               // A null list means no handler is connected at all, so removing from an unconnected
               // provider does nothing.
               if ((this.m_aEventSinkHelpers != null))
               {
                  // The count is read once, before the loop; this still holds after RemoveAt
                  // because the loop breaks straight after removing a sink.
                  int cnt = this.m_aEventSinkHelpers.Count;
                  int index = 0;
                  if ((0 < cnt))
                  {
                     do
                     {
                        AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = ((AimImageViewer40._IAimImageViewerContextEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                        // Delegate.Equals compares the target and the method, so a handler built
                        // again from the same method and object still matches; only sinks created
                        // for this event have a non-null field here.
                        if (((tmpSinkHelper.m_AcquisitionLineChangedDelegate != null) 
                                    && tmpSinkHelper.m_AcquisitionLineChangedDelegate.Equals(value)))
                        {
                           // The sink leaves the list before Unadvise, so if Unadvise throws, the
                           // list no longer holds the sink even though its COM connection may
                           // still exist.
                           this.m_aEventSinkHelpers.RemoveAt(index);
                           this.m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                           // Other sinks still use the connection point, so it stays open; for
                           // example, with three handlers added, removing one leaves two sinks and
                           // the connection intact.
                           if ((cnt > 1))
                           {
                              break;
                           }
                           // Reached only when the list held one sink, which was just removed: for
                           // example, add one handler and then remove it, cnt is 1, so the
                           // connection point is released and both fields are cleared, and the
                           // next add calls Init again.
                           System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                           this.m_ConnectionPoint = null;
                           this.m_aEventSinkHelpers = null;
                           break;
                        }
                        // No match at this index; if no sink matches, the loop ends at cnt without
                        // changing the list or the connection.
                        index = (index + 1);
                     }
                     while ((index < cnt));
                  }
               }
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
      }
      
      /// <summary>
      /// Same add and remove scheme as AcquisitionLineChanged, storing and matching the handler in
      /// the AcquisitionPointChanged delegate field.
      /// </summary>
      public event AimImageViewer40._IAimImageViewerContextEvents_AcquisitionPointChangedEventHandler AcquisitionPointChanged
      {
         add
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_ConnectionPoint == null))
               {
                  this.Init();
               }
               AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = new AimImageViewer40._IAimImageViewerContextEvents_SinkHelper();
               int tmpCookie;
               this.m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
               tmpSinkHelper.m_dwCookie = tmpCookie;
               tmpSinkHelper.m_AcquisitionPointChangedDelegate = value;
               this.m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
         remove
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_aEventSinkHelpers != null))
               {
                  int cnt = this.m_aEventSinkHelpers.Count;
                  int index = 0;
                  if ((0 < cnt))
                  {
                     do
                     {
                        AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = ((AimImageViewer40._IAimImageViewerContextEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                        if (((tmpSinkHelper.m_AcquisitionPointChangedDelegate != null) 
                                    && tmpSinkHelper.m_AcquisitionPointChangedDelegate.Equals(value)))
                        {
                           this.m_aEventSinkHelpers.RemoveAt(index);
                           this.m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                           // cnt counts sinks for every event, not just this one, so the
                           // connection point is released only when no handler of any event
                           // remains.
                           if ((cnt > 1))
                           {
                              break;
                           }
                           System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                           this.m_ConnectionPoint = null;
                           this.m_aEventSinkHelpers = null;
                           break;
                        }
                        index = (index + 1);
                     }
                     while ((index < cnt));
                  }
               }
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
      }
      
      /// <summary>
      /// Same scheme, using the RangeSelectChanged delegate field of each sink.
      /// </summary>
      public event AimImageViewer40._IAimImageViewerContextEvents_RangeSelectChangedEventHandler RangeSelectChanged
      {
         add
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_ConnectionPoint == null))
               {
                  this.Init();
               }
               AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = new AimImageViewer40._IAimImageViewerContextEvents_SinkHelper();
               int tmpCookie;
               this.m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
               tmpSinkHelper.m_dwCookie = tmpCookie;
               tmpSinkHelper.m_RangeSelectChangedDelegate = value;
               this.m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
         remove
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_aEventSinkHelpers != null))
               {
                  int cnt = this.m_aEventSinkHelpers.Count;
                  int index = 0;
                  if ((0 < cnt))
                  {
                     do
                     {
                        AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = ((AimImageViewer40._IAimImageViewerContextEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                        if (((tmpSinkHelper.m_RangeSelectChangedDelegate != null) 
                                    && tmpSinkHelper.m_RangeSelectChangedDelegate.Equals(value)))
                        {
                           this.m_aEventSinkHelpers.RemoveAt(index);
                           this.m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                           if ((cnt > 1))
                           {
                              break;
                           }
                           System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                           this.m_ConnectionPoint = null;
                           this.m_aEventSinkHelpers = null;
                           break;
                        }
                        index = (index + 1);
                     }
                     while ((index < cnt));
                  }
               }
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
      }
      
      /// <summary>
      /// Same scheme, using the Crop delegate field of each sink.
      /// </summary>
      public event AimImageViewer40._IAimImageViewerContextEvents_CropEventHandler Crop
      {
         add
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_ConnectionPoint == null))
               {
                  this.Init();
               }
               AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = new AimImageViewer40._IAimImageViewerContextEvents_SinkHelper();
               int tmpCookie;
               this.m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
               tmpSinkHelper.m_dwCookie = tmpCookie;
               tmpSinkHelper.m_CropDelegate = value;
               this.m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
         remove
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_aEventSinkHelpers != null))
               {
                  int cnt = this.m_aEventSinkHelpers.Count;
                  int index = 0;
                  if ((0 < cnt))
                  {
                     do
                     {
                        AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = ((AimImageViewer40._IAimImageViewerContextEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                        if (((tmpSinkHelper.m_CropDelegate != null) 
                                    && tmpSinkHelper.m_CropDelegate.Equals(value)))
                        {
                           this.m_aEventSinkHelpers.RemoveAt(index);
                           this.m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                           if ((cnt > 1))
                           {
                              break;
                           }
                           System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                           this.m_ConnectionPoint = null;
                           this.m_aEventSinkHelpers = null;
                           break;
                        }
                        index = (index + 1);
                     }
                     while ((index < cnt));
                  }
               }
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
      }
      
      /// <summary>
      /// Same scheme, using the Reuse delegate field of each sink.
      /// </summary>
      public event AimImageViewer40._IAimImageViewerContextEvents_ReuseEventHandler Reuse
      {
         add
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_ConnectionPoint == null))
               {
                  this.Init();
               }
               AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = new AimImageViewer40._IAimImageViewerContextEvents_SinkHelper();
               int tmpCookie;
               this.m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
               tmpSinkHelper.m_dwCookie = tmpCookie;
               tmpSinkHelper.m_ReuseDelegate = value;
               this.m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
         remove
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_aEventSinkHelpers != null))
               {
                  int cnt = this.m_aEventSinkHelpers.Count;
                  int index = 0;
                  if ((0 < cnt))
                  {
                     do
                     {
                        AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = ((AimImageViewer40._IAimImageViewerContextEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                        if (((tmpSinkHelper.m_ReuseDelegate != null) 
                                    && tmpSinkHelper.m_ReuseDelegate.Equals(value)))
                        {
                           this.m_aEventSinkHelpers.RemoveAt(index);
                           this.m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                           if ((cnt > 1))
                           {
                              break;
                           }
                           System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                           this.m_ConnectionPoint = null;
                           this.m_aEventSinkHelpers = null;
                           break;
                        }
                        index = (index + 1);
                     }
                     while ((index < cnt));
                  }
               }
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
      }
      
      /// <summary>
      /// Same scheme, using the OverlayDelete delegate field; a sink created here holds only this
      /// delegate, so it ignores the other five notifications.
      /// </summary>
      public event AimImageViewer40._IAimImageViewerContextEvents_OverlayDeleteEventHandler OverlayDelete
      {
         add
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_ConnectionPoint == null))
               {
                  this.Init();
               }
               AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = new AimImageViewer40._IAimImageViewerContextEvents_SinkHelper();
               int tmpCookie;
               this.m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
               tmpSinkHelper.m_dwCookie = tmpCookie;
               tmpSinkHelper.m_OverlayDeleteDelegate = value;
               this.m_aEventSinkHelpers.Add(tmpSinkHelper);
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
         remove
         {
            System.Threading.Monitor.Enter(this);
            try
            {
               if ((this.m_aEventSinkHelpers != null))
               {
                  int cnt = this.m_aEventSinkHelpers.Count;
                  int index = 0;
                  if ((0 < cnt))
                  {
                     do
                     {
                        AimImageViewer40._IAimImageViewerContextEvents_SinkHelper tmpSinkHelper = ((AimImageViewer40._IAimImageViewerContextEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                        if (((tmpSinkHelper.m_OverlayDeleteDelegate != null) 
                                    && tmpSinkHelper.m_OverlayDeleteDelegate.Equals(value)))
                        {
                           this.m_aEventSinkHelpers.RemoveAt(index);
                           this.m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                           if ((cnt > 1))
                           {
                              break;
                           }
                           System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                           this.m_ConnectionPoint = null;
                           this.m_aEventSinkHelpers = null;
                           break;
                        }
                        index = (index + 1);
                     }
                     while ((index < cnt));
                  }
               }
            }
            finally
            {
               System.Threading.Monitor.Exit(this);
            }
         }
      }
      
      /// <summary>
      /// Takes the COM object that raises the events; the cast throws InvalidCastException at
      /// construction if the object is not an IConnectionPointContainer, and no connection is made
      /// until the first handler is added.
      /// </summary>
      public _IAimImageViewerContextEvents_EventProvider(object container)
      {
         this.m_ConnectionPointContainer = ((IConnectionPointContainer)(container));
      }
      
      /// <summary>
      /// Does not unadvise sinks or release the connection point itself; it only runs the
      /// finalization path and then stops the garbage collector from finalizing this instance
      /// later.
      /// </summary>
      public void Dispose()
      {
         // Object.Finalize is protected, so it is reached through reflection; invoking it through
         // MethodInfo dispatches virtually to this instance.
         typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
         // Stops the garbage collector from running finalization again for this instance after it
         // has been run on purpose above.
         GC.SuppressFinalize(this);
      }
   }
   
   //
   // CoClass: AimImageViewerClass
   //
   [TypeLibType(TypeLibTypeFlags.FCanCreate)]
   [Guid("0C2C5BBF-5488-4F03-936B-79BB3D7EFC3D")]
   [ClassInterface(ClassInterfaceType.None)]
   [ComImport()]
   [DefaultMember("GetContext")]
   public class AimImageViewerClass : IAimImageViewer, AimImageViewer
   {
      
      /// <summary>
      /// DispId 0 together with DefaultMember makes GetContext the default member; like every
      /// method here, it has no managed body and the runtime forwards the call to the COM object.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(0)]
      [return: MarshalAs(UnmanagedType.Interface)]
      public virtual extern AimImageViewer40.AimImageViewerContext GetContext();
      
      /// <summary>
      /// The parent window is passed as a 32-bit int handle, as the COM interface declares it.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1)]
      public virtual extern void Create([In()] int ParentWindow);
      
      /// <summary>
      /// Returns the window handle as an int, in the same form as the ParentWindow argument that
      /// Create takes.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(2)]
      public virtual extern int GetWindowHandle();
      
      /// <summary>
      /// Takes the left and top position and the width and height as four separate ints, in that
      /// order.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(3)]
      public virtual extern void Move([In()] int Left, [In()] int lTop, [In()] int lWidth, [In()] int lHeight);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(4)]
      public virtual extern void Show([In()] bool Show);
      
      /// <summary>
      /// The result is marshaled as a raw IUnknown, so callers get an untyped object and must cast
      /// it to the interface they expect.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(5)]
      [return: MarshalAs(UnmanagedType.IUnknown)]
      public virtual extern object PrimaryImage();
      
      /// <summary>
      /// Returns the scrollbar's range, page size and position through four out parameters in one
      /// COM call; DispIds 6 to 12 are not used in this declaration.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(13)]
      public virtual extern void GetScrollbarProperties([In()] AimImageViewer40.enumAimImageViewerScrollBar ScrollBar, out int Minimum, out int lMaximum, out int PageSize, out int Position);
      
      /// <summary>
      /// Sets only the position of the chosen scrollbar; the range and page size are read with the
      /// call above.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(14)]
      public virtual extern void SetScrollbarPosition([In()] AimImageViewer40.enumAimImageViewerScrollBar ScrollBar, [In()] int Position);
   }
   
   //
   // CoClass: AimImageViewerContextClass
   //
   [TypeLibType(TypeLibTypeFlags.FCanCreate)]
   [Guid("4C590F62-A0C6-466F-BD70-E765E7AC3ED4")]
   [ComSourceInterfaces("AimImageViewer40._IAimImageViewerContextEvents\0\0")]
   [ClassInterface(ClassInterfaceType.None)]
   [ComImport()]
   public class AimImageViewerContextClass : IAimImageViewerContext, AimImageViewerContext, _IAimImageViewerContextEvents_Event
   {
      
      /// <summary>
      /// The get_ and set_ methods share DispId 14 and carry SpecialName, forming one COM property
      /// indexed by coordinate rather than two separate methods.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(14)]
      public virtual extern bool get_Animate([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(14)]
      public virtual extern void set_Animate([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate, [In()] bool Animate);
      
      /// <summary>
      /// AnimateMinimum, like AnimateMaximum below, is a property indexed by the same coordinate
      /// argument as Animate.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(15)]
      public virtual extern int get_AnimateMinimum([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(15)]
      public virtual extern void set_AnimateMinimum([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate, [In()] int Minimum);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(16)]
      public virtual extern int get_AnimateMaximum([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(16)]
      public virtual extern void set_AnimateMaximum([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate, [In()] int Maximum);
      
      /// <summary>
      /// Returns a viewer chosen by viewer type and index, marshaled as the AimImageViewer
      /// interface, so its calls go through the declarations above.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(20)]
      [return: MarshalAs(UnmanagedType.Interface)]
      public virtual extern AimImageViewer40.AimImageViewer Viewer([In()] AimImageViewer40.enumAimImageViewer ViewerType, [In()] int Index);
      
      /// <summary>
      /// The bitmap is passed as a raw IUnknown; the COM object decides which bitmap types it
      /// accepts.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(32)]
      public virtual extern void DrawToBitmap([In()] [MarshalAs(UnmanagedType.IUnknown)] object Bitmap);
      
      /// <summary>
      /// Returns the image coordinates under the mouse through five separate out parameters in a
      /// single COM call.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(33)]
      public virtual extern void GetMousePosition(out int plImageX, out int plImageY, out int plImageZ, out int plImageT, out int plImageC);
      
      /// <summary>
      /// The returned BStr is converted by the marshaler into a managed string.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(34)]
      [return: MarshalAs(UnmanagedType.BStr)]
      public virtual extern string GetMousePositionText();

      /// <summary>
      /// The overlay chosen by index comes back as an untyped IUnknown object.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(35)]
      [return: MarshalAs(UnmanagedType.IUnknown)]
      public virtual extern object GetVectorOverlay([In()] int Index);

      /// <summary>
      /// These events have no managed bodies; adding or removing a handler goes through the
      /// runtime's COM event support for the source interface named in ComSourceInterfaces, whose
      /// string form ends with a double null.
      /// </summary>
      public virtual extern event AimImageViewer40._IAimImageViewerContextEvents_AcquisitionLineChangedEventHandler AcquisitionLineChanged;
      public virtual extern event AimImageViewer40._IAimImageViewerContextEvents_AcquisitionPointChangedEventHandler AcquisitionPointChanged;
      public virtual extern event AimImageViewer40._IAimImageViewerContextEvents_RangeSelectChangedEventHandler RangeSelectChanged;
      public virtual extern event AimImageViewer40._IAimImageViewerContextEvents_CropEventHandler Crop;
      public virtual extern event AimImageViewer40._IAimImageViewerContextEvents_ReuseEventHandler Reuse;
      public virtual extern event AimImageViewer40._IAimImageViewerContextEvents_OverlayDeleteEventHandler OverlayDelete;
   }
   
   //
   // CoClass: AimImageViewerContextCoLocalizationClass
   //
   [TypeLibType(TypeLibTypeFlags.FCanCreate)]
   [Guid("1DB34BE1-8E03-4713-B543-680163A4BD34")]
   [ClassInterface(ClassInterfaceType.None)]
   [ComImport()]
   public class AimImageViewerContextCoLocalizationClass : IAimImageViewerContextCoLocalization, AimImageViewerContextCoLocalization
   {
      
      /// <summary>
      /// OLE_COLOR is carried as a 32-bit unsigned value; the getter and setter share DispId 9,
      /// forming a color property indexed by region number.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(9)]
      [return: ComAliasName("stdole.OLE_COLOR")]
      public virtual extern uint get_ImageRegionColor([In()] int lRegion);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(9)]
      public virtual extern void set_ImageRegionColor([In()] int lRegion, [In()] [ComAliasName("stdole.OLE_COLOR")] uint Color);
      
      /// <summary>
      /// Takes a single double factor as input and returns nothing.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(11)]
      public virtual extern void ThresholdsFromImageOverlay([In()] double SigmaFactor);
      
      /// <summary>
      /// Both the destination image and the result are raw IUnknown objects, so the returned
      /// object's type can only be checked at run time.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(12)]
      [return: MarshalAs(UnmanagedType.IUnknown)]
      public virtual extern object CutMask([In()] [MarshalAs(UnmanagedType.IUnknown)] object DestinationImage);
      
      /// <summary>
      /// The file name is marshaled as a BStr; ReadFile and WriteFile take only the path and return
      /// nothing.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(13)]
      public virtual extern void ReadFile([In()] [MarshalAs(UnmanagedType.BStr)] string FileName);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(14)]
      public virtual extern void WriteFile([In()] [MarshalAs(UnmanagedType.BStr)] string FileName);
   }
   
   //
   // CoClass: AimImageViewerContextDirectoryClass
   //
   [ClassInterface(ClassInterfaceType.None)]
   [TypeLibType(TypeLibTypeFlags.FCanCreate)]
   [Guid("300CEFA6-1710-4C1B-857D-951337360F7C")]
   [ComImport()]
   public class AimImageViewerContextDirectoryClass : IAimImageViewerContextDirectory, AimImageViewerContextDirectory
   {
      
      /// <summary>
      /// Returns the entry count as an int; Thumbnail below takes an entry number as its argument.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(2)]
      public virtual extern int Entries();
      
      /// <summary>
      /// Indexed property sharing DispId 6: each gallery text slot, by index, holds one
      /// enumAimImageInformationText identifier.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(6)]
      public virtual extern AimImageViewer40.enumAimImageInformationText get_GalleryTextEntry([In()] int lIndex);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(6)]
      public virtual extern void set_GalleryTextEntry([In()] int lIndex, [In()] AimImageViewer40.enumAimImageInformationText Identifier);
      
      /// <summary>
      /// Indexed property sharing DispId 7, keyed by information-text column, telling whether that
      /// column is used.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(7)]
      public virtual extern bool get_TableColumnUsed([In()] AimImageViewer40.enumAimImageInformationText Column);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [SpecialName]
      [DispId(7)]
      public virtual extern void set_TableColumnUsed([In()] AimImageViewer40.enumAimImageInformationText Column, [In()] bool Used);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(10)]
      [return: MarshalAs(UnmanagedType.IUnknown)]
      public virtual extern object GetImageInformation();
      
      /// <summary>
      /// Reads one information text, chosen by ID, from the image object passed in as IUnknown.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(11)]
      [return: MarshalAs(UnmanagedType.BStr)]
      public virtual extern string GetText([In()] [MarshalAs(UnmanagedType.IUnknown)] object Image, [In()] AimImageViewer40.enumAimImageInformationText ID);
      
      /// <summary>
      /// The thumbnail for the given entry comes back as an untyped IUnknown object.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(12)]
      [return: MarshalAs(UnmanagedType.IUnknown)]
      public virtual extern object Thumbnail([In()] int Entry);
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(13)]
      [return: MarshalAs(UnmanagedType.IUnknown)]
      public virtual extern object ClipboardContent();

      /// <summary>
      /// Delete, Cut, Copy, Paste and Load take no arguments and return nothing, so each acts only
      /// on the state the COM object already holds.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(14)]
      public virtual extern void Delete();

      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(15)]
      public virtual extern void Cut();

      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(16)]
      public virtual extern void Copy();
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(17)]
      public virtual extern void Paste();
      
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(18)]
      public virtual extern void Load();
   }
   
   //
   // CoClass: AimImageViewerContextHistogramClass
   //
   [ClassInterface(ClassInterfaceType.None)]
   [TypeLibType(TypeLibTypeFlags.FCanCreate)]
   [Guid("0E963D27-967E-40DA-A40F-C13E6A5172D8")]
   [ComImport()]
   public class AimImageViewerContextHistogramClass : IAimImageViewerContextHistogram, AimImageViewerContextHistogram
   {
      
      /// <summary>
      /// Takes the destination image and returns its result as raw IUnknown objects, the same
      /// signature as CutMask on the co-localization class, but through its own DispId 13 binding.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(13)]
      [return: MarshalAs(UnmanagedType.IUnknown)]
      public virtual extern object CutMask([In()] [MarshalAs(UnmanagedType.IUnknown)] object DestinationImage);
   }
}
