/*
 * Compiles a 2D convolution kernel into a dynamic method that computes one output pixel from
 * interleaved 8- or 16-bit samples with one or three components. The constructor emits IL in which
 * each nonzero weight is a constant, so zero taps cost only a pointer step and weights of 1 and -1
 * need no multiply. The sum is then scaled by factor, shifted by offset and clamped. Calc runs
 * that compiled code for the pixel at (xOut, yOut), reading from an array of line pointers and
 * writing the components to pOut.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Design;
using System.Reflection;
using System.Reflection.Emit;
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives
{
   internal class PrecompiledKernel
   {
      /// <summary>
      /// dataIn is an array of pointers to image lines, indexed by row; pOut points at the first
      /// byte of the output pixel.
      /// </summary>
      private unsafe delegate void funcPrototype(byte** dataIn, byte* pOut, int xOut, int yOut);
      /// <summary>
      /// Built once by the constructor and reused for every pixel, so the IL generation cost is
      /// paid once per kernel.
      /// </summary>
      private funcPrototype func;

      /// <summary>
      /// dataIn must hold line pointers for every row the kernel touches around yOut, and those
      /// lines must hold samples for every column it touches around xOut, so the image needs a
      /// border of half the kernel size.
      /// </summary>
      internal unsafe void Calc(byte** dataIn, byte* pOut, int xOut, int yOut)
      {
         func(dataIn, pOut, xOut, yOut);
      }

      internal unsafe PrecompiledKernel(float[,] kernel, double factor, double offset, bool Is16Bit, int NumberOfComponentsPerColor)
      {
         // The first kernel dimension steps over rows (added to yOut) and the second over columns
         // (added to xOut), so kernel[i, j] weighs the sample at row offset i - KernelWidth/2 and
         // column offset j - KernelHeight/2; for a 3x3 kernel both offsets run from -1 to 1.
         int KernelWidth = kernel.GetLength(0);
         int KernelHeight = kernel.GetLength(1);
         DynamicMethod method = new DynamicMethod("func", typeof(void), new Type[] { typeof(byte**), typeof(byte*), typeof(int), typeof(int) }, typeof(PrecompiledKernel).Module);
         method.DefineParameter(0, ParameterAttributes.In, "dataIn");
         method.DefineParameter(1, ParameterAttributes.In, "dataOut");
         method.DefineParameter(2, ParameterAttributes.In, "xOut");
         method.DefineParameter(3, ParameterAttributes.In, "yOut");

         ILGenerator il = method.GetILGenerator();

         // Locals 0 to 2 are the per-component accumulators, local 3 is the moving sample pointer,
         // t2 flags that the current component fell below zero and t3 that it exceeded the
         // maximum.
         il.DeclareLocal(typeof(double));
         il.DeclareLocal(typeof(double));
         il.DeclareLocal(typeof(double));
         LocalBuilder t = il.DeclareLocal(typeof(byte*));
         LocalBuilder t2 = il.DeclareLocal(typeof(bool));
         LocalBuilder t3 = il.DeclareLocal(typeof(bool));

         il.Emit(OpCodes.Ldc_R8, 0.0);
         il.Emit(OpCodes.Stloc_0);
         il.Emit(OpCodes.Ldc_R8, 0.0);
         il.Emit(OpCodes.Stloc_1);
         il.Emit(OpCodes.Ldc_R8, 0.0);
         il.Emit(OpCodes.Stloc_2);

         for (int i = 0; i < KernelWidth; i++)
         {
            // Loads dataIn[yOut + i - KernelWidth/2]; the row index is shifted left by 2 or 3 to
            // give a byte offset for 4- or 8-byte pointers, chosen by the pointer size of the
            // process that builds the kernel.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_3);
            il.Emit(OpCodes.Ldc_I4, -KernelWidth / 2 + i);
            il.Emit(OpCodes.Add);
            if (sizeof(byte*) == 4)
               il.Emit(OpCodes.Ldc_I4_2);
            else
               il.Emit(OpCodes.Ldc_I4, 3);
            il.Emit(OpCodes.Shl);
            il.Emit(OpCodes.Add);
            il.Emit(OpCodes.Ldind_I);
            // Turns the leftmost column into a byte offset: doubled for 16-bit samples, then
            // tripled as x + 2x for three components. Example with 16-bit RGB and column 9: 9 << 1
            // = 18, 18 + 36 = 54 bytes, which is 9 pixels of 6 bytes.
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Ldc_I4, -KernelHeight / 2);
            il.Emit(OpCodes.Add);
            if (Is16Bit)
            {
               il.Emit(OpCodes.Ldc_I4_1);
               il.Emit(OpCodes.Shl);
            }
            if (NumberOfComponentsPerColor == 3)
            {
               il.Emit(OpCodes.Dup);
               il.Emit(OpCodes.Ldc_I4_1);
               il.Emit(OpCodes.Shl);
               il.Emit(OpCodes.Add);
            }
            il.Emit(OpCodes.Add);
            il.Emit(OpCodes.Stloc_S, t);

            for (int j = 0; j < KernelHeight; j++)
            {
               double f = kernel[i, j];
               // A zero weight emits no load, only a step of the sample pointer over one whole
               // pixel so the next column stays aligned.
               if (f == 0)
               {
                  il.Emit(OpCodes.Ldloc_3);
                  il.Emit(OpCodes.Ldc_I4, Is16Bit ? NumberOfComponentsPerColor * 2 : NumberOfComponentsPerColor);
                  il.Emit(OpCodes.Add);
                  il.Emit(OpCodes.Stloc_3);
                  continue;
               }
               // Each component reads the sample at the pointer and then advances it by one sample
               // size, so a pixel's components are read in memory order.
               for (int k = 0; k < NumberOfComponentsPerColor; k++)
               {
                  switch (k)
                  {
                     case 0:
                        il.Emit(OpCodes.Ldloc_0);
                        break;
                     case 1:
                        il.Emit(OpCodes.Ldloc_1);
                        break;
                     case 2:
                        il.Emit(OpCodes.Ldloc_2);
                        break;
                  }
                  il.Emit(OpCodes.Ldloc_3);
                  il.Emit(OpCodes.Dup);
                  if (Is16Bit)
                     il.Emit(OpCodes.Ldc_I4_2);
                  else
                     il.Emit(OpCodes.Ldc_I4_1);
                  il.Emit(OpCodes.Add);
                  il.Emit(OpCodes.Stloc_3);
                  if (Is16Bit)
                     il.Emit(OpCodes.Ldind_U2);
                  else
                     il.Emit(OpCodes.Ldind_U1);
                  il.Emit(OpCodes.Conv_R8);
                  if (f != 1)
                  {
                     if (f == -1)
                        il.Emit(OpCodes.Neg);
                     else
                     {
                        il.Emit(OpCodes.Ldc_R8, f);
                        il.Emit(OpCodes.Mul);
                     }
                  }
                  il.Emit(OpCodes.Add);
                  switch (k)
                  {
                     case 0:
                        il.Emit(OpCodes.Stloc_0);
                        break;
                     case 1:
                        il.Emit(OpCodes.Stloc_1);
                        break;
                     case 2:
                        il.Emit(OpCodes.Stloc_2);
                        break;
                  }
               }
            }
         }

         int max = Is16Bit ? 65535 : 255;

         // Each accumulator becomes sum * factor + offset; two copies feed the below-zero and
         // above-max tests and the third is stored back, then clamped by them.
         for (int k = 0; k < NumberOfComponentsPerColor; k++)
         {
            il.Emit(OpCodes.Ldc_I4_0);
            il.Emit(OpCodes.Stloc, t2);
            il.Emit(OpCodes.Ldc_I4_0);
            il.Emit(OpCodes.Stloc, t3);

            switch (k)
            {
               case 0:
                  il.Emit(OpCodes.Ldloc_0);
                  break;
               case 1:
                  il.Emit(OpCodes.Ldloc_1);
                  break;
               case 2:
                  il.Emit(OpCodes.Ldloc_2);
                  break;
            }
            il.Emit(OpCodes.Ldc_R8, factor);
            il.Emit(OpCodes.Mul);
            il.Emit(OpCodes.Ldc_R8, (double)offset);
            il.Emit(OpCodes.Add);
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Dup);
            Label l1 = il.DefineLabel();
            Label l2 = il.DefineLabel();
            il.Emit(OpCodes.Ldc_R8, 0.0);
            il.Emit(OpCodes.Clt);
            il.Emit(OpCodes.Brfalse_S, l1);
            il.Emit(OpCodes.Ldc_I4_1);
            il.Emit(OpCodes.Stloc, t2);
            il.MarkLabel(l1);
            il.Emit(OpCodes.Ldc_R8, (double)max);
            il.Emit(OpCodes.Cgt);
            il.Emit(OpCodes.Brfalse_S, l2);
            il.Emit(OpCodes.Ldc_I4_1);
            il.Emit(OpCodes.Stloc, t3);
            il.MarkLabel(l2);
            switch (k)
            {
               case 0:
                  il.Emit(OpCodes.Stloc_0);
                  break;
               case 1:
                  il.Emit(OpCodes.Stloc_1);
                  break;
               case 2:
                  il.Emit(OpCodes.Stloc_2);
                  break;
            }
            {
               // Clamping acts on each component alone: an overflow sets this accumulator to max
               // and an underflow sets it to 0. Example with 8-bit RGB results (300, 100, -5):
               // the pixel is written as (255, 100, 0).
               l1 = il.DefineLabel();
               l2 = il.DefineLabel();
               il.Emit(OpCodes.Ldloc, t3);
               il.Emit(OpCodes.Ldc_I4_0);
               il.Emit(OpCodes.Beq_S, l2);
               il.Emit(OpCodes.Ldc_R8, (double)max);
               il.Emit(OpCodes.Stloc_S, (byte)k);

               il.MarkLabel(l2);
               il.Emit(OpCodes.Ldloc, t2);
               il.Emit(OpCodes.Ldc_I4_0);
               il.Emit(OpCodes.Beq_S, l1);
               il.Emit(OpCodes.Ldc_R8, (double)0.0);
               il.Emit(OpCodes.Stloc_S, (byte)k);

               il.MarkLabel(l1);
            }
         }
         // Component k goes to pOut plus k samples; the double is converted to a 16- or 8-bit
         // integer, which drops the fraction rather than rounding it.
         for (int k = 0; k < NumberOfComponentsPerColor; k++)
         {
            il.Emit(OpCodes.Ldarg_1);
            if (k != 0)
            {
               if (k == 1)
                  il.Emit(OpCodes.Ldc_I4_1);
               else if (k == 2)
                  il.Emit(OpCodes.Ldc_I4_2);
               if (Is16Bit)
               {
                  il.Emit(OpCodes.Ldc_I4_1);
                  il.Emit(OpCodes.Shl);
               }
               il.Emit(OpCodes.Add);
            }
            switch (k)
            {
               case 0:
                  il.Emit(OpCodes.Ldloc_0);
                  break;
               case 1:
                  il.Emit(OpCodes.Ldloc_1);
                  break;
               case 2:
                  il.Emit(OpCodes.Ldloc_2);
                  break;
            }
            if (Is16Bit)
            {
               il.Emit(OpCodes.Conv_U2);
               il.Emit(OpCodes.Stind_I2);
            }
            else
            {
               il.Emit(OpCodes.Conv_U1);
               il.Emit(OpCodes.Stind_I1);
            }
         }
         il.Emit(OpCodes.Ret);

         func = (funcPrototype)method.CreateDelegate(typeof(funcPrototype));
      }
   }
}
