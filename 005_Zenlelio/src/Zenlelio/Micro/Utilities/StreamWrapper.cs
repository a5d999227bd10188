/*
 * Passes each Stream operation to a wrapped stream. AllowRead, AllowWrite and AllowSeek only mask
 * the CanRead, CanWrite and CanSeek answers: Read, Write and Seek are forwarded whatever the flags
 * say, and only SetLength checks AllowWrite. On dispose, Disposing subscribers can mark the event
 * handled to keep the wrapped stream open.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Stream that delegates its implementation to an underlying stream instance. It allows read-/write- and seek access to toggled.
/// </summary>
public class StreamWrapper : Stream
{
    protected readonly Stream Stream;

    public StreamWrapper( Stream stream )
    {
        Stream = stream;
    }

    public bool AllowRead { get; set; } = true;

    public bool AllowWrite { get; set; } = true;

    public bool AllowSeek { get; set; } = true;

    /// <summary>
    /// A flag can only hide a capability the inner stream has, never add one: both must be true.
    /// </summary>
    public override bool CanRead => Stream.CanRead && AllowRead;

    public override bool CanSeek => Stream.CanSeek && AllowSeek;

    public override bool CanWrite => Stream.CanWrite && AllowWrite;

    public override long Length => Stream.Length;

    public override long Position
    {
        get => Stream.Position;
        set => Stream.Position = value;
    }

    public event EventHandler<HandledEventArgs> Disposing;

    public override void Flush()
    {
        Stream.Flush();
    }

    public override long Seek( long offset, SeekOrigin origin )
    {
        return Stream.Seek( offset, origin );
    }

    /// <exception cref="NotSupportedException"></exception>
    public override void SetLength( long value )
    {
        if (!AllowWrite)
        {
            throw new NotSupportedException( "The stream does not support writing, which is required for SetLength." );
        }
        Stream.SetLength( value );
    }

    public override int Read( byte[] buffer, int offset, int count )
    {
        return Stream.Read( buffer, offset, count );
    }

    public override void Write( byte[] buffer, int offset, int count )
    {
        Stream.Write( buffer, offset, count );
    }

    public override string ToString()
    {
        // Names the wrapped stream inside the brackets.
        return "StreamWrapper<" + Stream.ToString() + ">";
    }

    protected override void Dispose( bool disposing )
    {
        var args = new HandledEventArgs();

        // Handlers run before the inner stream is disposed. Setting Handled leaves the wrapped
        // stream open, so whoever owns it can keep using it after this wrapper is disposed.
        Disposing?.Invoke( this, args );

        if (!args.Handled)
        {
            Stream.Dispose();
        }

        base.Dispose( disposing );
    }
}
