using System; using System.Drawing; using System.Reflection; using System.Resources; using System.Windows.Forms;
// Generator (run once with Mono, not built) of the restore wizard's resources in src/Resources:
//   mcs WizardResources.gen.cs -r:System.Windows.Forms -r:System.Drawing
//   mono WizardResources.gen.exe . Blank.ico 4qhj 4pyr   (the image lists' hidden resource names as keys)
// Images and icon are blank placeholders (the check states as plain squares).
// Mono's ImageListStreamer made from an ImageList forgets its images and size, so they are set here.
class WizardResourcesGenerator {
 // Blank images; the check-state list is white, grey and black (unchecked, partly, checked).
 // Mono's streamer keeps only fully opaque images, and only in a list of more than one row (four
 // images a row): the state list gets two unused white images to have a second row.
 static Bitmap Glyph(int i, bool states) {
  var b = new Bitmap(16,16);
  using (var g = Graphics.FromImage(b))
   g.Clear(states && i == 1 ? Color.Gray : (states && i == 2 ? Color.Black : Color.White));
  return b; }
 static ImageListStreamer Blank(int n, bool states) {
  var il = new ImageList(); il.ColorDepth = ColorDepth.Depth32Bit; il.ImageSize = new Size(16,16);
  var imgs = new Image[n]; for (int i=0;i<n;i++) imgs[i] = Glyph(i, states);
  foreach (var img in imgs) il.Images.Add(img);
  var s = il.ImageStream;
  var t = typeof(ImageListStreamer); var bf = BindingFlags.NonPublic|BindingFlags.Instance;
  t.GetField("image_size", bf).SetValue(s, new Size(16,16)); t.GetField("images", bf).SetValue(s, imgs); t.GetField("back_color", bf).SetValue(s, Color.Transparent);
  return s; }
 static void Main(string[] a){
  using (var w = new ResourceWriter(a[0] + "/ADChangesForm.resources")) { w.AddResource(a[2], Blank(8, false)); w.AddResource(a[3], Blank(5, true)); }
  using (var w = new ResourceWriter(a[0] + "/WizardForm.resources")) { w.AddResource("$this.Icon", new Icon(a[1])); }
  // A hidden text stands as its own name.
  using (var w = new ResourceWriter(a[0] + "/RestoreForm.resources")) { w.AddResource("label1.Text", "label1.Text"); }
 }}
