using System;

namespace Be26Native;

public sealed partial class NativeCalculationService
{
   // Room for a full result document; a larger answer costs one more call.
   const int InitialBufferSize = 1 << 16;

   /// <summary>
   /// Runs one engine export over the model. The buffer protocol: the model goes in as
   /// zero-terminated Latin-1 bytes, and <c>*max</c> holds the size of the caller's buffer. The
   /// engine sets <c>*max</c> to the length of its answer and returns the buffer when the answer is
   /// in it. When the answer does not fit it returns null with <c>*max</c> larger than the buffer,
   /// and the call is repeated with a buffer of that size. Null with no larger size is a failure.
   /// </summary>
   static unsafe string InvokeXmlExport(string modelXml, NativeExport export)
   {
      var model = Latin1.GetBytes(modelXml + "\0");
      var mem = new byte[InitialBufferSize];
      while (true)
      {
         int max = mem.Length;
         byte* answer;
         fixed (byte* m = model)
         fixed (byte* b = mem)
            answer = export(m, b, &max);
         if (answer is not null)
            return Latin1.GetString(mem, 0, max);
         if (max <= mem.Length)
            throw new InvalidOperationException("The calculation engine gave no answer.");
         mem = new byte[max];
      }
   }
}
