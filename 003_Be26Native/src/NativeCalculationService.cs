/*
 * Runs a calculation through a native engine library and packages the outcome as a BeCalcResult. A
 * model arrives either as a Be05Model, serialized to XML bytes and decoded as Latin-1, or as a
 * caller's XML string. Compute first makes sure the engine is initialized, then asks the engine
 * for result XML. If that XML carries a diagnostic it returns a failed result; otherwise it
 * fetches key XML and reads four numbers from the result XML. Any exception becomes a failed
 * result carrying its message.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using BeComponents.Services;
using FenbeVan.Model;

namespace Be26Native;

[SupportedOSPlatform("windows")]
[SupportedOSPlatform("maccatalyst")]
public sealed partial class NativeCalculationService : ICalculationService
{
   static readonly Encoding Latin1 = Encoding.Latin1;
   static readonly CultureInfo Da = CultureInfo.GetCultureInfo("da-DK");
   /// <summary>
   /// Runs once for all threads and is then cached. Off Windows, or when the library lacks the init
   /// export, the value is 0, which counts as success.
   /// </summary>
   static readonly System.Lazy<int> s_engineInit = new(() =>
   {
      if (!OperatingSystem.IsWindows()) return 0;
      try { return NativeMethods.Be06Init(); }
      catch (EntryPointNotFoundException) { return 0; }
   }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

   public Task<BeCalcResult> RunAsync(Be05Model webModel)
   {
      ArgumentNullException.ThrowIfNull(webModel);
      // Moves the native work to a thread-pool thread; RunXml instead runs on the caller's thread.
      return Task.Run(() => Compute(webModel));
   }

   /// <summary>
   /// Compute from a caller-supplied model XML string.
   /// </summary>
   public BeCalcResult RunXml(string modelXml)
   {
      ArgumentException.ThrowIfNullOrWhiteSpace(modelXml);
      return Compute(modelXml);
   }

   static BeCalcResult Compute(Be05Model webModel)
   {
      return Compute(Latin1.GetString(webModel.ToXmlBytes()));
   }

   static BeCalcResult Compute(string modelXml)
   {
      try
      {
         EnsureEngineInitialized();

         // The engine takes a language flag: 1 when the current language is "en", otherwise 0.
         var lang = BeCulture.Language == "en" ? 1 : 0;
         var resXml = InvokeResXml(modelXml, lang);
         if (BeCalcResult.TryReadDiagnostic(resXml, out var diagnosticCode, out var diagnosticMsg))
            return new BeCalcResult { Success = false, DiagnosticCode = diagnosticCode, ErrorMessage = diagnosticMsg, ResXml = resXml };
         // Key XML is requested only after the result XML shows no diagnostic.
         var keyXml = InvokeKeyXml(modelXml, lang);

         return new BeCalcResult
         {
            Success = true,
            ResXml = resXml,
            KeyXml = keyXml,
            QhAnnualMWh = TryReadDouble(resXml, "QhAnnual"),
            QhPerM2 = TryReadDouble(resXml, "QhPerM2"),
            QDhwAnnualMWh = TryReadDouble(resXml, "QDhwAnnual"),
            HeatedArea = TryReadDouble(resXml, "Aopvarmet")
         };
      }
      catch (Exception ex)
      {
         // Failures are returned rather than thrown, so ResXml and KeyXml stay unset here.
         return new BeCalcResult { Success = false, ErrorMessage = ex.Message };
      }
   }

   static void EnsureEngineInitialized()
   {
      if (!OperatingSystem.IsWindows()) return;
      var init = s_engineInit.Value;
      // A nonzero code is cached in the Lazy, so every later call throws the same error without
      // retrying init.
      if (init != 0)
         throw new InvalidOperationException($"Engine initialization failed (code {init}).");
   }

   /// <summary>
   /// The lambda captures lang because NativeExport has no language parameter.
   /// </summary>
   static unsafe string InvokeResXml(string modelXml, int lang) =>
      InvokeXmlExport(modelXml, (model, mem, max) => NativeMethods.Be06Res(model, mem, max, lang));

   static unsafe string InvokeKeyXml(string modelXml, int lang) =>
      InvokeXmlExport(modelXml, (model, mem, max) => NativeMethods.Be06Keys(model, mem, max, lang));

   unsafe delegate byte* NativeExport(byte* model, byte* mem, int* max);

   static class NativeMethods
   {
      [DllImport("Be26Eng", ExactSpelling = true)]
      [SupportedOSPlatform("windows"), SupportedOSPlatform("maccatalyst")]
      internal static extern unsafe byte* Be06Res(byte* model, byte* mem, int* max, int lang);

      [DllImport("Be26Eng", ExactSpelling = true)]
      [SupportedOSPlatform("windows"), SupportedOSPlatform("maccatalyst")]
      internal static extern unsafe byte* Be06Keys(byte* model, byte* mem, int* max, int lang);

      [DllImport("Be26Eng", ExactSpelling = true)]
      [SupportedOSPlatform("windows")]
      internal static extern int Be06Init();
   }

   private static double TryReadDouble(string xml, string elementName)
   {
      try
      {
         var child = XDocument.Parse(xml).Descendants(elementName).FirstOrDefault();
         // Parses with Danish culture, so "1.234,5" reads as 1234.5. A missing element, unparsable
         // text or malformed XML all yield 0. The whole document is reparsed on each call.
         return child is not null && double.TryParse(child.Value, NumberStyles.Float | NumberStyles.AllowThousands, Da, out var v) ? v : 0;
      }
      catch
      {
         return 0;
      }
   }

}
