/*
 * Holds one sprite's state: texture, centre position, rotation, origin and tint for drawing, plus
 * a vivo flag and a vite counter that starts at 2.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Space_Invaders
{
    public class Oggetto
    {
        public Texture2D texture = null;
        public Vector2 posizione = Vector2.Zero;
        public float direzione = 0f;
        public float velocità = 0f;
        public Vector2 origine = Vector2.Zero;
        public Color colore = Color.White;

        public bool vivo = false;
        public int vite = 2;
    }
}
