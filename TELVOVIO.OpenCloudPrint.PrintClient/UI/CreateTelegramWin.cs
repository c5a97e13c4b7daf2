/*
 * Builds a JSON print request from this form's inputs and hands it to the TextViewerWin that owns
 * the form. Load applies the localized texts and fills the printer list. The create button builds
 * an outer object with a fresh key and the order type, plus a nested parameters object holding the
 * printer, both template URLs and two data arrays parsed from the text boxes. On success the JSON
 * goes into the owner's text box and this form closes. Any failure is shown in a message box and
 * the form stays open so the input can be corrected.
 */
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;

namespace TELVOVIO.OpenCloudPrint.PrintClient.UI
{
    public partial class CreateTelegramWin : Form
    {
        public CreateTelegramWin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Localizes the form's texts for this type first, then fills the printer list, then brings
        /// the window to the front.
        /// </summary>
        private void CreateTelegramWin_Load(object sender, EventArgs e)
        {
            LanguageHelper.SetLang(this, typeof(CreateTelegramWin));
            this.GetPrinterList();
            this.Activate();
        }

        /// <summary>
        /// Copies the local printer names into the combo box and preselects the first one, so the
        /// create button has a printer without user action. With no printers found, nothing is
        /// selected.
        /// </summary>
        private void GetPrinterList()
        {
            var list = PrintNames.GetLocalPrinter();
            foreach (var item in list)
            {
                cbbPriners.Items.Add(item);
            }
            if (cbbPriners.Items.Count > 0)
            {
                cbbPriners.SelectedIndex = 0;
            }
        }

        private void btnCreateTelegram_Click(object sender, EventArgs e)
        {
            // para is the outer request; parameters is filled step by step and attached to para
            // only after both data arrays have parsed.
            var para = new JObject();
            var parameters = new JObject();
            try
            {
                // A new GUID on every click, so two requests built from the same input still get
                // different keys.
                para.Add("key", Guid.NewGuid());
                string orderType = "Print";
                para.Add("orderType",orderType);

                // With no printer selected this throws, and the outer catch reports it like any
                // other input error.
                parameters.Add("printName", cbbPriners.SelectedItem.ToString());
                parameters.Add("tempUrl", txtStandardTemplateURL.Text.Trim());

                try
                {
                    // The text is wrapped in brackets so comma-separated items parse as one JSON
                    // array. For example, "a","b" becomes ["a","b"] with two elements, and an
                    // empty box gives an empty array.
                    JArray printData = (JArray)JsonConvert.DeserializeObject("[" + txtPrintData.Text + "]");
                    parameters.Add("printData", printData);
                }
                catch (Exception exp)
                {
                    // Rethrows with the parse exception text appended, so the message box shown by
                    // the outer catch also carries the parser's own details.
                    throw new System.Exception("标准数据解析错误,（密文）格式为\"+pulldata获取密文数据+\",多个打印数据间逗号分隔，外层无需[]符号." + exp.ToString());
                }

                parameters.Add("customTempUrl", txtCustomTemplateURL.Text.Trim());

                try
                {
                    // Same bracket wrapping as the print data. A single JSON object, as in the
                    // demo values, becomes a one-element array.
                    JArray customData = (JArray)JsonConvert.DeserializeObject("[" + txtCustmonData.Text + "]");
                    parameters.Add("customData", customData);
                }
                catch (Exception exp)
                {
                    throw new System.Exception("用户自定义数据解析错误，请提供标准的json对象数据，如{\"key1\":\"value1\",\"key2\":\"value2\"...}" + exp.ToString());
                }

                para.Add("parameters", parameters);


                // The form must be opened with a TextViewerWin as its Owner. Any other owner makes
                // this cast throw into the outer catch, and nothing is written.
                TextViewerWin textViewer = (TextViewerWin)Owner;
                textViewer.txtText.Text = para.ToString();
                textViewer.txtMsg.Text ="";
                this.Close();
            }
            catch (Exception ex)
            {
                // Every failure above ends here, so the owner is never changed and this form is
                // not closed.
                MessageBox.Show("输入非法数据:" + ex.Message);
            }
        }

        /// <summary>
        /// Fills all four inputs with sample values but leaves the printer selection alone, so the
        /// sample can be sent to any listed printer.
        /// </summary>
        private void btnDemo_Click(object sender, EventArgs e)
        {
            txtStandardTemplateURL.Text = "https://template-storage.example/print-tmpl/template-88dc5829-f419-4ab7-b8ae-feb32605a189.1616503574823.txt";
            txtPrintData.Text = "\"9XR7FEUvv/J9BWiMc02qM8IBW3f+j592F4nskdvvGT0CvnKb8dpvQlqwklpmF7VGwdcM5MHMiln+0d8wSjY7S7lAgOPrZz4W0Vj9sROipFu16wJ1aZQ8oB5JHCYzrUTL6Zo6KmaTbc66Yd6e29oYsXF6ueiIaj2Li0QH/ymRq6PbCNhbKcH4XCLvJhroitt1rVYHO30if7/jW1ojiPp8N7FZNA/lvEZII7MdRXyx8qoX7Z/Thy9jM8wvRUz5tMAD+uVzds+OPqhQJjlJSWgkizvzPNlXwzGnlhJYCni/kn3y9wNJFeqyJU9QyUNt4y2WxlBmY4XvWZilOdh7Z+K7btK42JBWziUzygbVJDmESj/P/hcfjTlayYHFArdcrHh4cCwyV9wPIXZcmDxBVv13vp4gAWBiA2nN9tsKiouXUFgDTfwUuUy/7D8Ek46aOBBuXSJAKQrhiFjQRde2RLb04stNWDM8WOf8tGU1n1o6H6bMjtdlJJ0UpqqccYi6Z454ftsOduUriUmvfCBpeYouxmilpFhSKYbpnXQtDTC0RfupZvXauaLnunDY50SLy2GqzcKe5/PY2LZkhi96rwMs4HOTYOiAAYgR+tT/7R9qAetltqBt+Eq8BemPaYEOGTz6u+W1K/cY0JqJOMqx3nFBd6eccSYvDKYe5jUFVbMZUdKnhE5s6OSd9PVnvgYc34lOTOG/zlKp/g0vAGTjMhwtly3sgMd7xeEo2FnZXjXy7jTSqIK6Il9Mo5seESJVHwT8so1WYYjjezXBfA/YXiB3Os5Zbu0MVM5SGv7iuuz61HaxOWEnldYmfa/6eVdg1XtaGcSzVR1lgZq3PK+6RDsXfksp/cFRhLSc+J8juH1T6GWeSla0rkE/vmizLMqDYCx3y2TVlkLmUrX8Hyz+mslyZNel9qhlDc+mVkUnyOEK5eryDRpRth9eUY+XAF35aIvm59Tt6iJH97x4PTXfvlNU6y2y9f5fU1gKJwh4eIP7gmrCwG1hbk1iv1HYpjIziKia1Cp+cVkEjgT9rkKZvs1FryNjPusT1l9PoH++AFUiCXC4ymwPuUHfOVxmEaNdJoVw3pLo5nUOYQCGAFWPOfxgIe/+pfQj4bpONn77jSqiL8PWpYZB2hBZcIknLtVLv0tq/JLcfT2D9sUsAq1d3qbjl84fzkqhUsU9N1OR1pU+0Q5jYhDlMSf8a6n4jBU2paQIUsFUZ/Ov9+98puaxPlSNo6e8bYkNwN/SZ85g4ET5FsEb235dw58AneeluRaZQjruhLh3uKfKVQFkKiwKJThdZxCzbO0zgqm2QT0YomKdJz+VIbSADmyK9QVnQp/HYnXXWSbA2sa/LE+2jSjY5kND0SkJiy8h/QfXHRCwamMaGnGQGO8eGfCgh1ehhoFnT1NAJJNpdh21CAeV5CcqaV6abhiSP1TS0SN2oSeCX0fj1kWaIxdvRH1Qu9OmXUiUsPQs6fRo/SsYOvtXq77IvLL27eKEuuq92y2+XL7ulyoYqPu9GgcFYJes1P8zidFNDl1a+y2S54gx64uNYH8fmGBLUuOXs60aZF1UW3pW24HD8iVuIIpkiTVQJ8s+39NFUxdkdSGjajdBtcTQwcZoEC+mDwEZYRvWHtIPI6I64gAk6XzBxb7PfqHSY6MR3kMUVeGu\"";
            txtCustomTemplateURL.Text = "https://template-storage.example/custom-template/custom-68b301ba-5a84-4f59-99d4-4f61d7fab06d.1625130566765.txt";
            txtCustmonData.Text = "{\"text\":\"文本变量传值\",\"barcode\":\"112345678 \",\"qrcode\":\"http://www.shop.example\",\"goods\":[{\"seq\":\"1\",\"goodsname\":\"苹果\",\"goodscount\":\"5个\"},{\"seq\":\"2\",\"goodsname\":\"水蜜桃\",\"goodscount\":\"6个\"},{\"seq\":\"1\",\"goodsname\":\"樱桃\",\"goodscount\":\"500g\"}]}";
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
