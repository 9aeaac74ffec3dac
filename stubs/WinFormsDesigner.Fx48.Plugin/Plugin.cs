// Stand-in for the plug-in API of the form-designer host program (WinFormsDesigner.Fx48.Plugin).
// The host itself can't be had here; these are only the types the GARVAVAN.Controls plug-in
// classes use, written from their callers, so that the plug-ins build and can be driven by tests.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace WinFormsDesigner.Fx48.Plugin
{
    /// <summary>Marks a class as the adapter the host uses for controls of the given type.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ControlAdapterAttribute : Attribute
    {
        public ControlAdapterAttribute(Type controlType)
        {
            ControlType = controlType;
        }

        public Type ControlType { get; }
    }

    /// <summary>Marks a class as a hook that adds code to the form the host generates.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FormCodegenHookAttribute : Attribute
    {
    }

    public interface IControlAdapter
    {
        Type TargetControlType { get; }
    }

    /// <summary>Saves and restores a control's collections as lists of string dictionaries.</summary>
    public interface ISerializationAdapter
    {
        Dictionary<string, List<Dictionary<string, string>>> ExportCollections(Control source);

        void ApplyCollections(Control target, Dictionary<string, List<Dictionary<string, string>>> collections);
    }

    /// <summary>
    /// Builds the preview copy of a control; a null clone means the host builds the preview by
    /// exporting the source's collections and applying them to a new control.
    /// </summary>
    public interface IPreviewAdapter : ISerializationAdapter
    {
        Control CloneForPreview(Control source);
    }

    /// <summary>Gives the lines that go into InitializeComponent for a control.</summary>
    public interface ICodegenAdapter : IControlAdapter
    {
        string GenerateInitCode(Control control);
    }

    /// <summary>Appends code to the generated form; each method returns how many lines it added.</summary>
    public interface IFormCodegenHook
    {
        int GenerateComponentInitCode(StringBuilder sb, FormCodegenContext ctx);

        int GenerateClassBodyCode(StringBuilder sb, FormCodegenContext ctx);
    }

    /// <summary>What a codegen hook is told about the form being generated.</summary>
    public class FormCodegenContext
    {
        /// <summary>Every component on the form, nested controls included.</summary>
        public IList<IComponent> Components { get; set; }

        /// <summary>The form itself.</summary>
        public Control RootControl { get; set; }

        public string ClassName { get; set; }

        /// <summary>
        /// Makes a valid C# identifier of a name: a character that can't stand in one becomes '_',
        /// and a leading digit gets a '_' before it.
        /// </summary>
        public string SanitizeIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name)) return "_";
            var sb = new StringBuilder(name.Length + 1);
            foreach (char c in name)
            {
                switch (char.GetUnicodeCategory(c))
                {
                    case UnicodeCategory.UppercaseLetter:
                    case UnicodeCategory.LowercaseLetter:
                    case UnicodeCategory.TitlecaseLetter:
                    case UnicodeCategory.ModifierLetter:
                    case UnicodeCategory.OtherLetter:
                    case UnicodeCategory.LetterNumber:
                    case UnicodeCategory.DecimalDigitNumber:
                    case UnicodeCategory.ConnectorPunctuation:
                    case UnicodeCategory.NonSpacingMark:
                    case UnicodeCategory.SpacingCombiningMark:
                    case UnicodeCategory.Format:
                        sb.Append(c);
                        break;
                    default:
                        sb.Append('_');
                        break;
                }
            }
            // An identifier can't start with a digit or a combining mark.
            if (!char.IsLetter(sb[0]) && sb[0] != '_' &&
                char.GetUnicodeCategory(sb[0]) != UnicodeCategory.LetterNumber)
                sb.Insert(0, '_');
            return sb.ToString();
        }
    }
}
