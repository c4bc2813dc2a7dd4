/*
 * Localizes WinForms forms by reflecting over their instance fields. It looks up keys of the form
 * TypeName.fieldName (and TypeName.Text for the title) in a dictionary loaded from a language
 * file. LoadTranslationFromFile must run before TranslateForm or TranslateAllForms, or every
 * lookup misses and nothing changes. QueryPageAndCreateTranslations works the other way round: it
 * writes the current texts of the same fields in key = text form. Objects that implement
 * IHaveNonTransList can exclude controls by their Name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// Marks string fields whose values should be translated. Both TranslateForm and
    /// QueryPageAndCreateTranslations need exactly one instance of it on a field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    internal sealed class TranslatableAttribute : Attribute
    {
        public TranslatableAttribute()
        {
        }
    }

    public static class Translator
    {
        /// <summary>
        /// Replaced as a whole by LoadTranslationFromFile, never edited in place.
        /// </summary>
        private static Dictionary<string, string> Translations = new Dictionary<string, string>();


        public static void TranslateForm(object obj)
        {
            Type objType = obj.GetType();
            List<string> NonTransElement = new List<string>();
            
            // The exclusion list matches Control.Name, not the field name. The two usually agree
            // for designer-generated fields.
            IHaveNonTransList nonTransList = obj as IHaveNonTransList;
            if (nonTransList != null)
                NonTransElement = nonTransList.NotTranslatableElements;

            string ElementName = objType.Name;

            string titleKey = ElementName + ".Text";
            bool TransOk = false;
            string text = GetToken(titleKey, out TransOk);

            if (TransOk)
            {
                Form form = obj as Form;
                if (form != null)
                    form.Text = text;
            }

            FieldInfo[] fields = objType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                object value = field.GetValue(obj);
                if (value == null)
                    continue;
                Control control = value as Control;
                if (control != null)
                {
                    if (NonTransElement.Contains(control.Name))
                        continue;
                }

                string key = ElementName + "." + field.Name;
                TransOk = false;

                // A string field is set directly only when it carries the attribute and has a
                // translation. In every other case it falls through to ApplyResource, which
                // ignores strings.
                if (value.GetType() == typeof(string))
                {
                    object[] attributes = field.GetCustomAttributes(typeof(TranslatableAttribute), true);
                    // GetUpperBound(0) == 0 means the array has exactly one element.
                    if (attributes.GetUpperBound(0) == 0)
                    {
                        text = GetToken(key, out TransOk);
                        if (TransOk)
                        {
                            field.SetValue(obj, text);
                            continue;
                        }
                    }
                }

                TransOk = false;
                text = GetToken(key, out TransOk);
                
                if (TransOk)
                    ApplyResource(field.GetValue(obj), text);
                
            }
        }

        /// <summary>
        /// On a miss it returns the key itself with Find set to false, so callers must check Find
        /// before using the text.
        /// </summary>
        private static string GetToken(string key, out bool Find)
        {
            if (Translations.ContainsKey(key))
            {
                Find = true;
                return Translations[key];
            }
            else
            {
                Find = false;
                return key;
            }
        }

        /// <summary>
        /// Matches exact runtime types only, so subclasses of these controls and any other types
        /// are left untouched.
        /// </summary>
        private static void ApplyResource(object Control, string value)
        {
            if (Control == null)
                return;

            if (Control.GetType() == typeof(Label))
                ((Label)Control).Text = value;
            else if (Control.GetType() == typeof(Button))
                ((Button)Control).Text = value;
            else if (Control.GetType() == typeof(RadioButton))
                ((RadioButton)Control).Text = value;
            else if (Control.GetType() == typeof(CheckBox))
                ((CheckBox)Control).Text = value;
            else if (Control.GetType() == typeof(TabPage))
                ((TabPage)Control).Text = value;
            else if (Control.GetType() == typeof(LinkLabel))
                ((LinkLabel)Control).Text = value;
            else if (Control.GetType() == typeof(ToolStripButton))
                ((ToolStripButton)Control).Text = value;
            else if (Control.GetType() == typeof(ToolStripMenuItem))
                ((ToolStripMenuItem)Control).Text = value;
        }

        /// <summary>
        /// Indexes the live OpenForms collection, so only forms open at the time of the call are
        /// translated.
        /// </summary>
        public static void TranslateAllForms()
        {
            for (int i = 0; i < Application.OpenForms.Count; i++)
                Translator.TranslateForm(Application.OpenForms[i]);
        }

        /// <summary>
        /// Produces lines like "MainForm.okButton = OK" for the title, for the eight supported
        /// control types and for attributed string fields. They are appended to a fixed file path,
        /// and each call ends with a blank line.
        /// </summary>
        public static void QueryPageAndCreateTranslations(object obj)
        {
            List<string> NonTransElement = new List<string>();

            IHaveNonTransList nonTransList = obj as IHaveNonTransList;
            if (nonTransList != null)
                NonTransElement = nonTransList.NotTranslatableElements;

            Type objType = obj.GetType();
            string ElementName = objType.Name;
            StringBuilder translated = new StringBuilder();

            object objSource = null;

            Form form = obj as Form;
            if (form != null)
            {
                string line = ElementName + ".Text = " + form.Text;
                translated.AppendLine(line);
                objSource = form;
            }
            
            // Control fields are read from objSource, which is set only when obj is a Form or a
            // UserControl.
            if (objSource == null)
            {
                UserControl userControl = obj as UserControl;
                if (userControl != null)
                    objSource = userControl;
            }


            FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                
                object value = field.GetValue(obj);
                
                Control control = value as Control;
                if (control != null)
                {
                    if (NonTransElement.Contains(control.Name))
                        continue;
                }

                bool TransOk = false;

                string key = ElementName + "." + field.Name;
                string text = null;

                // The checks look at the declared field type, not at the value's runtime type.
                if (field.FieldType == typeof(Label))
                {
                    TransOk = true;
                    text = ((Label)field.GetValue(objSource)).Text;
                }
                if (field.FieldType == typeof(Button))
                {
                    TransOk = true;
                    text = ((Button)field.GetValue(objSource)).Text;
                }
                if (field.FieldType == typeof(RadioButton))
                {
                    TransOk = true;
                    text = ((RadioButton)field.GetValue(objSource)).Text;
                }
                if (field.FieldType == typeof(CheckBox))
                {
                    TransOk = true;
                    text = ((CheckBox)field.GetValue(objSource)).Text;
                }
                if (field.FieldType == typeof(TabPage))
                {
                    TransOk = true;
                    text = ((TabPage)field.GetValue(objSource)).Text;
                }
                if (field.FieldType == typeof(LinkLabel))
                {
                    TransOk = true;
                    text = ((LinkLabel)field.GetValue(objSource)).Text;
                }
                if (field.FieldType == typeof(ToolStripButton))
                {
                    TransOk = true;
                    text = ((ToolStripButton)field.GetValue(objSource)).Text;
                }
                if (field.FieldType == typeof(ToolStripMenuItem))
                {
                    TransOk = true;
                    text = ((ToolStripMenuItem)field.GetValue(objSource)).Text;
                }
                if (field.FieldType == typeof(string))
                {
                    object[] attributes = field.GetCustomAttributes(typeof(TranslatableAttribute), true);
                    if (attributes.GetUpperBound(0) == 0)
                    {
                        TransOk = true;
                        text = (string)field.GetValue(obj);
                    }
                }

                if (!TransOk)
                    continue;

                // A null text is written as an empty value, so the key still appears in the
                // output.
                if (text == null)
                    text = "";

                string line = key + " = " + text;
                translated.AppendLine(line);
            }


            try
            {
                translated.AppendLine();
                string path = @"c:\test\1.txt";
                // Write failures are swallowed, so this call never throws because of the output
                // file.
                File.AppendAllText(path, translated.ToString(), Encoding.UTF8);
            }
            catch
            {
            }

        }

        public static void LoadTranslationFromFile()
        {
            Dictionary<string, string> NewTranslations = new Dictionary<string, string>();

            string language = Settings.pLanguage;

            // For the default language it returns early and leaves the current dictionary in
            // place.
            if (language == Constant.Settings_LNGDef)
                return;

            // Looks for a file named after the language, with the .lng extension, in the
            // application's base directory.
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, language + ".lng");

            if (!File.Exists(filePath))
                return;

            string[] lines = File.ReadAllLines(filePath, Encoding.Default);

            foreach (string line in lines)
            {
                try
                {
                    // Lines starting with "[" are treated as section headers and skipped, so keys
                    // from all sections share one namespace.
                    if (!line.Trim().StartsWith("["))
                    {
                        // The line is split at the first '=' only, so values may contain '='. A
                        // line without '=' has no parts[1]; it throws and is skipped. A later
                        // duplicate key overwrites an earlier one.
                        string[] parts = line.Split(new char[] { '=' }, 2);
                        NewTranslations[parts[0].Trim()] = parts[1].Trim();
                    }
                }
                catch
                {
                }
            }


            // Swapped in only after the whole file is parsed, so readers see either the old or the
            // new set.
            Translations = NewTranslations;
        }
        public static Constants Constant
        {
            get
            {
                // Every access creates a new Constants instance.
                return new Constants();
            }
        }

    }
}
