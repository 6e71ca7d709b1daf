using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;

public partial class Controls_temp_LifecycleGraphics : Microsoft.ACEEngineering.ErrorHandling.BasePage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string lifecycle = Request.QueryString["LC"].ToString();
        string status = Request.QueryString["Status"].ToString();

        // Only the statuses green and red are rendered, and they also choose the base image file;
        // any other value writes no image.
        if (status == "green" || status == "red")
        {
            LoadLCGraphic(lifecycle, status);
        }
    }

    private bool ThumbnailCallback()
    {
        return false;
    }

    private void LoadLCGraphic(string strLC, string status)
    {
        //Get Base Image
        string filename = Server.MapPath("../images/"+ status +"LC.jpg");

        //Get Label Text
        string photoCaption = strLC;

        //Set Font, Background, Text Colors
        Font fontTextFont = new Font("Tahoma", 6);
        SolidBrush shadowBrush = new SolidBrush(Color.White);
        SolidBrush textBrush = new SolidBrush(Color.Black);

        // Set Shadow Text Position
        PointF shadowPoint = new PointF(6, 26);

        // Set Text Position
        PointF textPoint = new PointF(5, 25);

        //Load Base Image
        Bitmap filenameBitMap = new Bitmap(filename);

        //Load Base Image
        System.Drawing.Image image = new Bitmap(filename);

        Graphics Graphic;

        //Create a Thumbnail GFX target
        using (System.Drawing.Image thumbnail = image.GetThumbnailImage(100, 75, new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero))
        {
            //GDI object wich paints the target thumbnail GFX
            Graphic = Graphics.FromImage(thumbnail);

            //Set Text Rendering
            Graphic.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            
            //Set Edge Smoothing
            Graphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            //Draw Caption Label on Top of Image
            Graphic.DrawString(photoCaption, fontTextFont, shadowBrush, shadowPoint);
            Graphic.DrawString(photoCaption, fontTextFont, textBrush, textPoint);

            //Tell Client What Kind of Content type to expect
            Response.ContentType = "image/jpeg";

            //Output and save the final GFX
            thumbnail.Save(Response.OutputStream, ImageFormat.Jpeg);

            //Release GDI thumbnail resource
            thumbnail.Dispose();
        }

        //Release GDI Resources
        shadowBrush.Dispose();
        // Graphic is only disposed here, after the using block, so it outlives the thumbnail it
        // draws on.
        textBrush.Dispose();
        fontTextFont.Dispose();

        image.Dispose();
        Graphic.Dispose();
        filenameBitMap.Dispose();
    }
}
