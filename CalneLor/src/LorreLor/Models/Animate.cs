/*
 * Static helpers that run Xamarin.Forms rotation and translation animations on a view. Every move
 * is relative to the view's current TranslationX and TranslationY, and each step is awaited, so
 * the steps run one after another. Callers await the returned Task to know when the whole sequence
 * has ended.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LorreLor.Models
{
    public class Animate
    {
        public static async Task BallAnimate( View view)
        {
            // Relative spin of one full turn in 250 ms, then two bounces. Top goes 20 then 10
            // while time counts 2 then 0, so the first hop rises 20 units and the second rises 10.
            await view.RelRotateTo(360, 250);
            int Top = 20;
            int time = 2;
            do
            {
                await view.TranslateTo(view.TranslationX, view.TranslationY - Top, 300, Easing.CubicOut);
                await view.TranslateTo(view.TranslationX, view.TranslationY + Top, 100, Easing.CubicIn);
                Top -= 10;
                time--;
            } while (time != 0);
        }

        public static async Task VibrationAnimate( View view)
        {
            int time = 5;
            do
            {
                // Each cycle shifts 7 units left and then 7 right. The second call reads
                // TranslationX after the first has finished, so it returns to the start, five
                // times in 10 ms steps.
                await view.TranslateTo(view.TranslationX-7, view.TranslationY,10, Easing.CubicOut);
                await view.TranslateTo(view.TranslationX+7, view.TranslationY,10, Easing.CubicIn);
                time--;
            } while (time != 0);
        }

        public static async Task ToRt(View view,int Right)
        {
            await view.TranslateTo(view.TranslationX+Right, view.TranslationY,200, Easing.CubicOut);
        }

        public static async Task ToLf(View view, int Right)
        {
            await view.TranslateTo(view.TranslationX - Right, view.TranslationY, 200, Easing.CubicOut);
        }


        public static async Task ToUp(View view, int Up)
        {
            await view.TranslateTo(view.TranslationX, view.TranslationY - Up, 200, Easing.CubicOut);
        }

        public static async Task ToDn(View view, int Up)
        {
            await view.TranslateTo(view.TranslationX, view.TranslationY + Up, 200, Easing.CubicOut);
        }
    }
}
