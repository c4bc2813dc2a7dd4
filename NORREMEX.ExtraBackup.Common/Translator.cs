using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

namespace NORREMEX.ExtraBackup.Common
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    internal sealed class TranslatableAttribute : Attribute
    {
        public TranslatableAttribute()
        {
        }
    }

    public static class Translator
    {
        private static Dictionary<string, string> Translations = new Dictionary<string, string>();


        public static void TranslateForm(object obj)
        {
            Type objType = obj.GetType();
            List<string> NonTransElement = new List<string>();
            
            IHaveNonTransList formClass2 = obj as IHaveNonTransList;
            if (formClass2 != null)
                NonTransElement = formClass2.NotTranslatableElements;

            string ElementName = objType.Name;

            string s_former = ElementName + ".Text";
            bool TransOk = false;
            string s_latter = GetToken(s_former, out TransOk);

            if (TransOk)
            {
                Form objRect = obj as Form;
                if (objRect != null)
                    objRect.Text = s_latter;
            }

            FieldInfo[] FildsAll = objType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < FildsAll.Length; i++)
            {
                FieldInfo FieldInform = FildsAll[i];
                object value = FieldInform.GetValue(obj);
                if (value == null)
                    continue;
                Control control = value as Control;
                if (control != null)
                {
                    if (NonTransElement.Contains(control.Name))
                        continue;
                }

                string s_baseV = ElementName + "." + FieldInform.Name;
                TransOk = false;

                if (value.GetType() == typeof(string))
                {
                    object[] objs222 = FieldInform.GetCustomAttributes(typeof(TranslatableAttribute), true);
                    if (objs222.GetUpperBound(0) == 0)
                    {
                        s_latter = GetToken(s_baseV, out TransOk);
                        if (TransOk)
                        {
                            FieldInform.SetValue(obj, s_latter);
                            continue;
                        }
                    }
                }

                TransOk = false;
                s_latter = GetToken(s_baseV, out TransOk);
                
                if (TransOk)
                    ApplyResource(FieldInform.GetValue(obj), s_latter);
                
            }
        }

        private static string GetToken(string s1, out bool Find)
        {
            if (Translations.ContainsKey(s1))
            {
                Find = true;
                return Translations[s1];
            }
            else
            {
                Find = false;
                return s1;
            }
        }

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

        public static void TranslateAllForms()
        {
            for (int i = 0; i < Application.OpenForms.Count; i++)
                Translator.TranslateForm(Application.OpenForms[i]);
        }

        public static void QueryPageAndCreateTranslations(object obj)
        {
            List<string> NonTransElement = new List<string>();

            IHaveNonTransList formClass2 = obj as IHaveNonTransList;
            if (formClass2 != null)
                NonTransElement = formClass2.NotTranslatableElements;

            Type objType = obj.GetType();
            string ElementName = objType.Name;
            StringBuilder Transltead = new StringBuilder();

            object objSource = null;

            Form objFormTitle = obj as Form;
            if (objFormTitle != null)
            {
                string a1 = ElementName + ".Text = " + objFormTitle.Text;
                Transltead.AppendLine(a1);
                objSource = objFormTitle;
            }
            
            if (objSource == null)
            {
                UserControl objUserControl = obj as UserControl;
                if (objUserControl != null)
                    objSource = objUserControl;
            }


            FieldInfo[] FildsAll = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < FildsAll.Length; i++)
            {
                FieldInfo FieldInform = FildsAll[i];
                
                object value = FieldInform.GetValue(obj);
                
                Control control = value as Control;
                if (control != null)
                {
                    if (NonTransElement.Contains(control.Name))
                        continue;
                }

                bool TransOk = false;

                string s_baseV = ElementName + "." + FieldInform.Name;
                string s_latter = null;

                if (FieldInform.FieldType == typeof(Label))
                {
                    TransOk = true;
                    s_latter = ((Label)FieldInform.GetValue(objSource)).Text;
                }
                if (FieldInform.FieldType == typeof(Button))
                {
                    TransOk = true;
                    s_latter = ((Button)FieldInform.GetValue(objSource)).Text;
                }
                if (FieldInform.FieldType == typeof(RadioButton))
                {
                    TransOk = true;
                    s_latter = ((RadioButton)FieldInform.GetValue(objSource)).Text;
                }
                if (FieldInform.FieldType == typeof(CheckBox))
                {
                    TransOk = true;
                    s_latter = ((CheckBox)FieldInform.GetValue(objSource)).Text;
                }
                if (FieldInform.FieldType == typeof(TabPage))
                {
                    TransOk = true;
                    s_latter = ((TabPage)FieldInform.GetValue(objSource)).Text;
                }
                if (FieldInform.FieldType == typeof(LinkLabel))
                {
                    TransOk = true;
                    s_latter = ((LinkLabel)FieldInform.GetValue(objSource)).Text;
                }
                if (FieldInform.FieldType == typeof(ToolStripButton))
                {
                    TransOk = true;
                    s_latter = ((ToolStripButton)FieldInform.GetValue(objSource)).Text;
                }
                if (FieldInform.FieldType == typeof(ToolStripMenuItem))
                {
                    TransOk = true;
                    s_latter = ((ToolStripMenuItem)FieldInform.GetValue(objSource)).Text;
                }
                if (FieldInform.FieldType == typeof(string))
                {
                    object[] objs222 = FieldInform.GetCustomAttributes(typeof(TranslatableAttribute), true);
                    if (objs222.GetUpperBound(0) == 0)
                    {
                        TransOk = true;
                        s_latter = (string)FieldInform.GetValue(obj);
                    }
                }

                if (!TransOk)
                    continue;

                if (s_latter == null)
                    s_latter = "";

                string a1 = s_baseV + " = " + s_latter;
                Transltead.AppendLine(a1);
            }


            try
            {
                Transltead.AppendLine();
                string s111 = @"c:\test\1.txt";
                File.AppendAllText(s111, Transltead.ToString(), Encoding.UTF8);
            }
            catch
            {
            }

        }

        public static void LoadTranslationFromFile()
        {
            Dictionary<string, string> NewTranslations = new Dictionary<string, string>();

            string NameFile = Settings.pLanguage;

            if (NameFile == Constant.Settings_LNGDef)
                return;

            string FilePatch = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, NameFile + ".lng");

            if (!File.Exists(FilePatch))
                return;

            string[] Strings1 = File.ReadAllLines(FilePatch, Encoding.Default);

            foreach (string s1 in Strings1)
            {
                try
                {
                    if (!s1.Trim().StartsWith("["))
                    {
                        string[] s2 = s1.Split(new char[] { '=' }, 2);
                        NewTranslations[s2[0].Trim()] = s2[1].Trim();
                    }
                }
                catch
                {
                }
            }


            Translations = NewTranslations;
        }
        public static Constants Constant
        {
            get
            {
                return new Constants();
            }
        }

    }
}
