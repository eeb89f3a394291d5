/*
 * A fixed-size form that lists the values of a customization dictionary in a combo box and
 * preselects one of them; the caller reads the choice with GetSelectedValue after the dialog
 * closes through OK or Cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

public sealed class SelectionDialog : Form {
    private Button bOK;
    private ComboBox comboBox;
    private Button bCancel;
    internal Label MessageLabel;
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    public SelectionDialog(Dictionary<string, string> customizations) {
        InitializeComponent();
        List<string> items = new List<string>();
        foreach (var cust in customizations.Values) {
            items.Add(cust);
        }
        comboBox.Items.AddRange(items.ToArray());
        if (comboBox.Items.Count > 0) {
            // Preselects the "p1n" entry when it is present and the first entry otherwise; with no
            // items, the text stays empty.
            if (comboBox.Items.Contains("p1n"))
                comboBox.Text = comboBox.Items[comboBox.Items.IndexOf("p1n")].ToString();
            else
                comboBox.Text = comboBox.Items[0].ToString();
        }
    }

    private void InitializeComponent() {
        var resourceManager = new System.ComponentModel.ComponentResourceManager(typeof(SelectionDialog));
        this.bOK = new System.Windows.Forms.Button();
        this.comboBox = new System.Windows.Forms.ComboBox();
        this.MessageLabel = new System.Windows.Forms.Label();
        this.bCancel = new System.Windows.Forms.Button();
        this.SuspendLayout();
        //
        // bOK
        //
        this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.bOK.Location = new System.Drawing.Point(155, 91);
        this.bOK.Name = "bOK";
        this.bOK.Size = new System.Drawing.Size(75, 23);
        this.bOK.TabIndex = 0;
        this.bOK.Text = "OK";
        this.bOK.UseVisualStyleBackColor = true;
        this.bOK.Click += bOK_Click;
        //
        // comboBox
        //
        this.comboBox.FormattingEnabled = true;
        this.comboBox.Location = new System.Drawing.Point(12, 55);
        this.comboBox.Name = "comboBox";
        this.comboBox.Size = new System.Drawing.Size(299, 21);
        this.comboBox.TabIndex = 2;
        //
        // MessageLabel
        //
        this.MessageLabel.Location = new System.Drawing.Point(10, 9);
        this.MessageLabel.Name = "lExplanation";
        this.MessageLabel.Size = new System.Drawing.Size(298, 43);
        this.MessageLabel.TabIndex = 3;
        this.MessageLabel.Text = "In order to use all the ADCR features, a Customization Version should be selecte" +
"d.";
        //
        // bCancel
        //
        this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.bCancel.Location = new System.Drawing.Point(236, 91);
        this.bCancel.Name = "bCancel";
        this.bCancel.Size = new System.Drawing.Size(75, 23);
        this.bCancel.TabIndex = 4;
        this.bCancel.Text = "Cancel";
        this.bCancel.UseVisualStyleBackColor = true;
        //
        // SelectionDialog
        //
        this.AcceptButton = this.bOK;

        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.bCancel;
        this.ClientSize = new System.Drawing.Size(322, 125);
        this.Controls.Add(this.bCancel);
        this.Controls.Add(this.MessageLabel);
        this.Controls.Add(this.comboBox);
        this.Controls.Add(this.bOK);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Icon = ((System.Drawing.Icon)(resourceManager.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "CustomizationForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "ADCR File Location";
        this.ResumeLayout(false);

    }

    /// <summary>
    /// Returns the combo box text, which the user may also type freely because the box keeps its
    /// editable default style.
    /// </summary>
    public string GetSelectedValue() {
        return comboBox.Text;
    }

    private void bOK_Click(object sender, EventArgs e) {
        Close();
    }
}
