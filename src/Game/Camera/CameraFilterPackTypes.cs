// Unity builds the Camera Filter Pack into this assembly, where CameraFilterManager finds its filters by name
// (System.Type.GetType): they are forwarded to the assembly that holds them here.
[assembly: System.Runtime.CompilerServices.TypeForwardedTo(typeof(CameraFilterPack_Color_RGB))]
