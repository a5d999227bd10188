// The image classes' namespace is CyriTix; code of every part still names it by its former name
// Zenlelio.Micro.Imaging, relative to Zenlelio.Micro (Imaging.ImageDocument, using Imaging.Primitives).
global using Imaging = CyriTix;
