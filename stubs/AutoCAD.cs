// Stands in for the host (AutoCAD): one active document in memory, system variables in a
// dictionary, an editor that keeps a view, a transient manager that keeps what is added, colours,
// the colour dialog (handed on to the WinForms one) and block thumbnails (a blank bitmap).
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        public Database Database { get; } = new();
        public Editor Editor { get; } = new();

        public DocumentLock LockDocument() => new();
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; } = new();
    }

    public static class Application
    {
        /// <summary>
        /// The stand-in has no help: nothing is shown.
        /// </summary>
        public static void InvokeHelp(string helpFile, string topic)
        {
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> SystemVariables = new(StringComparer.OrdinalIgnoreCase)
        {
            ["CGEOCS"] = "",
            ["CVPORT"] = 2
        };

        public static DocumentCollection DocumentManager { get; } = new();

        public static Windows.Window MainWindow { get; } = new();

        public static object GetSystemVariable(string name) => SystemVariables[name];

        public static void SetSystemVariable(string name, object value) => SystemVariables[name] = value;

        public static void ShowModelessWindow(System.Windows.Window window) => window.Show();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        private ViewTableRecord _view = new();

        public ViewTableRecord GetCurrentView() => _view.Copy();

        public void SetCurrentView(ViewTableRecord view) => _view = view.Copy();
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract class Drawable : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public enum TransientDrawingMode
    {
        DirectShortTerm,
        DirectTopmost,
        Highlight
    }

    public class TransientManager : IDisposable
    {
        private readonly Dictionary<Drawable, TransientDrawingMode> _transients = new();

        public static TransientManager CurrentTransientManager { get; } = new();

        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            _transients[drawable] = mode;
            return true;
        }

        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers) => _transients.Remove(drawable);

        public void UpdateTransient(Drawable drawable, IntegerCollection viewportNumbers)
        {
        }

        /// <summary>
        /// The current manager outlives the using blocks that wrap it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByBlock,
        ByAci,
        ByColor
    }

    public sealed class Color
    {
        private Color(ColorMethod method, short index, byte red, byte green, byte blue)
        {
            ColorMethod = method;
            ColorIndex = index;
            Red = red;
            Green = green;
            Blue = blue;
        }

        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;

        public static Color FromColor(System.Windows.Media.Color color) => new(ColorMethod.ByColor, 0, color.R, color.G, color.B);

        public static Color FromColorIndex(ColorMethod method, short index)
        {
            var rgb = method == ColorMethod.ByAci ? EntityColor.LookUpRgb((byte) index) : 0;
            return new Color(method, index, (byte) (rgb >> 16), (byte) (rgb >> 8), (byte) rgb);
        }
    }

    public static class EntityColor
    {
        /// <summary>
        /// The index colour as 0xRRGGBB: 1-7 the named colours, 8 and 9 and 250-255 greys, and
        /// 10-249 a wheel of 24 hues in steps of 15 degrees, full or half saturated, at five
        /// brightnesses.
        /// </summary>
        public static int LookUpRgb(byte colorIndex)
        {
            int[] named = {0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0};
            int[] greys = {0x333333, 0x505050, 0x696969, 0x828282, 0xBEBEBE, 0xFFFFFF};
            if (colorIndex < 10) return named[colorIndex];
            if (colorIndex >= 250) return greys[colorIndex - 250];
            var hue = (colorIndex / 10 - 1) * 15.0;
            var saturation = colorIndex % 2 == 0 ? 1.0 : 0.5;
            var value = new[] {1.0, 0.65, 0.5, 0.3, 0.15}[colorIndex % 10 / 2];
            int Channel(double n)
            {
                var k = (n + hue / 60) % 6;
                return (int) Math.Round(255 * (value - value * saturation * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1))));
            }
            return (Channel(5) << 16) | (Channel(3) << 8) | Channel(1);
        }
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        /// <summary>
        /// The stand-in has no drawing view to focus.
        /// </summary>
        public static void SetFocusToDwgView()
        {
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>
    /// The host's main window; the stand-in has none, so its handle is zero.
    /// </summary>
    public class Window
    {
        public IntPtr Handle => IntPtr.Zero;
    }

    /// <summary>
    /// Hands on to the WinForms colour dialog; the colour chosen comes back as a true colour.
    /// </summary>
    public class ColorDialog
    {
        public bool IncludeByBlockByLayer { get; set; }
        public Colors.Color Color { get; set; }

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            using var dialog = new System.Windows.Forms.ColorDialog();
            if (Color != null)
                dialog.Color = System.Drawing.Color.FromArgb(Color.Red, Color.Green, Color.Blue);
            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
                Color = Colors.Color.FromColor(System.Windows.Media.Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B));
            return result;
        }
    }
}

namespace Autodesk.AutoCAD.Windows.Data
{
    public static class CMLContentSearchPreviews
    {
        /// <summary>
        /// The stand-in renders nothing: a blank 32 by 32 bitmap.
        /// </summary>
        public static ImageSource GetBlockTRThumbnail(BlockTableRecord record) =>
            BitmapSource.Create(32, 32, 96, 96, PixelFormats.Bgra32, null, new byte[32 * 32 * 4], 32 * 4);
    }
}
