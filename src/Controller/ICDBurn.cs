/*
 * Declares the shell's CD-burning COM interface by its IID so managed code can read the recorder
 * drive letter, start a burn or check for a recordable drive. It also declares a string-to-string
 * request delegate.
 */
using System;
using System.Text;
using AppModule.InterProcessComm;
using FileCopier.Data;
using System.Runtime.InteropServices;

namespace FileCopier.Controller
{
    // Define the ICDBurn COM interface and indicate the method names.
    [ComImport,
    Guid("3d73a659-e5d0-4d42-afc0-5121ba425c8d"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
     public interface ICDBurn {
          /// <summary>
          /// path receives the drive string. size gives the buffer's capacity in characters.
          /// </summary>
          void GetRecorderDriveLetter([MarshalAs(UnmanagedType.LPWStr)]  System.Text.StringBuilder path, uint size);
          void Burn(IntPtr hwnd);
          void HasRecordableDrive(ref bool hasDrive);
     }

     public delegate string RequestHandler(string request);
}
