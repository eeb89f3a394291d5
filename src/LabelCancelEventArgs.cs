/*
 * Event data that pairs the inherited Cancel flag with a label string.
 */
using System.ComponentModel;
using System.Windows.Forms;

public sealed class LabelCancelEventArgs : CancelEventArgs
{
   /// <summary>
   /// Stays null until SetLabel assigns it.
   /// </summary>
   private string m_Label = null;

   public LabelCancelEventArgs() : base()
   {
   }

   public string GetLabel()
   {
      return this.m_Label;
   }

   public void SetLabel( string v )
   {
      this.m_Label = v;
   }
};
