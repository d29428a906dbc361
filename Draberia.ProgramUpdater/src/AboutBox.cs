using System;
using System.Reflection;
using System.Windows.Forms;

namespace Draberia.ProgramUpdater
{
    /// <summary>
    /// Shows the product name and version that the program's assembly carries.
    /// </summary>
    public partial class AboutBox : Form
    {
        public AboutBox()
        {
            InitializeComponent();

            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
            // Without a product attribute the assembly's own name stands in for it.
            string productName = (product != null) ? product.Product : assembly.GetName().Name;

            this.Text = string.Format("About {0}", productName);
            this.productNameLabel.Text = productName;
            this.versionLabel.Text = string.Format("Version {0}", assembly.GetName().Version);
        }
    }
}
