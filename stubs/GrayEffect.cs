// Stand-in for the grey shader effect on offline students' pictures. The real effect is an HLSL
// pixel shader, which cannot be compiled here; this one carries a hand-assembled ps_2_0
// pass-through shader, so the picture is drawn as it is.
using System.IO;
using System.Windows.Media.Effects;

namespace EasyClassServer.MyEffects
{
    public class GrayEffect : ShaderEffect
    {
        // texld r0, t0, s0; mov oC0, r0
        private static readonly uint[] PassThrough = {
            0xFFFF0200,
            0x0200001F, 0x80000000, 0xB0030000,
            0x0200001F, 0x90000000, 0xA00F0800,
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,
            0x02000001, 0x800F0800, 0x80E40000,
            0x0000FFFF,
        };

        private static PixelShader _shader;

        public static readonly System.Windows.DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(GrayEffect), 0);

        public GrayEffect()
        {
            if (_shader == null)
            {
                MemoryStream ms = new MemoryStream();
                foreach (uint token in PassThrough)
                {
                    ms.Write(System.BitConverter.GetBytes(token), 0, 4);
                }
                ms.Position = 0;
                _shader = new PixelShader();
                _shader.SetStreamSource(ms);
                _shader.Freeze();
            }
            PixelShader = _shader;
            UpdateShaderValue(InputProperty);
        }
    }
}
