/*
 * Declares managed interfaces that bind two Java interfaces from the Apache HTTP MIME content
 * package, so .NET code can call them through Java peers. IContentBody extends IContentDescriptor
 * and adds a file name and a method that writes the body to a stream. The descriptor exposes the
 * charset, the length and the type strings. Each Register attribute pairs a member with its Java
 * name and JNI signature, and names a connector on an invoker type.
 */
using System;
using System.IO;
using Android.Runtime;
using Java.Interop;

namespace Org.Apache.Http.Entity.Mime.Content
{
  /// <summary>
  /// The third argument names the invoker type that is used to wrap a Java object implementing this
  /// interface.
  /// </summary>
  [Register("org/apache/http/entity/mime/content/ContentBody", "", "Org.Apache.Http.Entity.Mime.Content.IContentBodyInvoker")]
  public interface IContentBody : IContentDescriptor, IJavaObject, IDisposable, IJavaPeerable
  {

    string Filename {
      // The handler string names a method on the invoker and the assembly SelneVo.Droid; both
      // must match the built assembly.
      [Register("getFilename", "()Ljava/lang/String;", "GetGetFilenameHandler:Org.Apache.Http.Entity.Mime.Content.IContentBodyInvoker, SelneVo.Droid")]
      get;
    }
    /// <summary>
    /// The JNI signature takes a java.io.OutputStream and returns void, and the managed side sees
    /// that parameter as a Stream.
    /// </summary>
    [Register("writeTo", "(Ljava/io/OutputStream;)V", "GetWriteTo_Ljava_io_OutputStream_Handler:Org.Apache.Http.Entity.Mime.Content.IContentBodyInvoker, SelneVo.Droid")]
    void WriteTo(Stream p0);

  }
  [Register("org/apache/http/entity/mime/content/ContentDescriptor", "", "Org.Apache.Http.Entity.Mime.Content.IContentDescriptorInvoker")]
  public interface IContentDescriptor : IJavaObject, IDisposable, IJavaPeerable
  {

    string Charset {
      [Register("getCharset", "()Ljava/lang/String;", "GetGetCharsetHandler:Org.Apache.Http.Entity.Mime.Content.IContentDescriptorInvoker, SelneVo.Droid")]
      get;
    }

    long ContentLength {
      // The J in the signature is a Java long, which matches the 64-bit C# long.
      [Register("getContentLength", "()J", "GetGetContentLengthHandler:Org.Apache.Http.Entity.Mime.Content.IContentDescriptorInvoker, SelneVo.Droid")]
      get;
    }

    string MediaType {
      [Register("getMediaType", "()Ljava/lang/String;", "GetGetMediaTypeHandler:Org.Apache.Http.Entity.Mime.Content.IContentDescriptorInvoker, SelneVo.Droid")]
      get;
    }

    string MimeType {
      [Register("getMimeType", "()Ljava/lang/String;", "GetGetMimeTypeHandler:Org.Apache.Http.Entity.Mime.Content.IContentDescriptorInvoker, SelneVo.Droid")]
      get;
    }

    string SubType {
      [Register("getSubType", "()Ljava/lang/String;", "GetGetSubTypeHandler:Org.Apache.Http.Entity.Mime.Content.IContentDescriptorInvoker, SelneVo.Droid")]
      get;
    }

    string TransferEncoding {
      [Register("getTransferEncoding", "()Ljava/lang/String;", "GetGetTransferEncodingHandler:Org.Apache.Http.Entity.Mime.Content.IContentDescriptorInvoker, SelneVo.Droid")]
      get;
    }
  }
}
