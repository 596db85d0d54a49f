using System.Windows.Forms;
using Xunit;
public class Probe
{
    [Fact]
    public void Shows()
    {
        var f = new Lornevia.OperationControl.SounderOperationForms.SynchronisationForm();
        f.Show();
        Application.DoEvents();
        Assert.True(f.Visible);
        f.Close();
    }
}
