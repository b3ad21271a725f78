using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Particles drawn on a canvas: while emitting, images of the particle sprite appear at the emitter at a steady
/// rate, in one of the particle colors, drift with their speed and disappear at the end of their life.
/// Pause keeps the particles where they are, Stop clears them, Restart starts emitting anew.
/// </summary>
public class CanvasParticleEmitter : MonoBehaviour
{
    public Sprite ParticleSprite;
    public Color[] ParticleColorsArray = new Color[] { Color.white };
    public float ParticlesPerSecond = 10f;
    public float ParticleLifetime = 1f;
    public Vector2 ParticleVelocity = new Vector2(0f, 100f);
    public bool EmitOnEnable = true;

    private class Particle
    {
        public Image Image;
        public float Age;
    }

    private List<Particle> particles = new List<Particle>();
    private bool emitting;
    private bool paused;
    private float emissionTimer;

    private void OnEnable()
    {
        if (EmitOnEnable)
        {
            RestartEmitter();
        }
    }

    public void RestartEmitter()
    {
        StopEmitter();
        emitting = true;
    }

    public void PauseEmitter()
    {
        paused = true;
    }

    public void StopEmitter()
    {
        emitting = false;
        paused = false;
        emissionTimer = 0;
        for (int i = 0; i < particles.Count; i++)
        {
            Destroy(particles[i].Image.gameObject);
        }
        particles.Clear();
    }

    private void Update()
    {
        if (paused)
        {
            return;
        }

        float deltaTime = Time.unscaledDeltaTime;
        for (int i = particles.Count - 1; i >= 0; i--)
        {
            Particle particle = particles[i];
            particle.Age += deltaTime;
            if (particle.Age >= ParticleLifetime)
            {
                Destroy(particle.Image.gameObject);
                particles.RemoveAt(i);
                continue;
            }
            particle.Image.rectTransform.anchoredPosition += ParticleVelocity * deltaTime;
        }

        if (emitting)
        {
            emissionTimer += deltaTime * ParticlesPerSecond;
            while (emissionTimer >= 1f)
            {
                emissionTimer -= 1f;
                Image image = new GameObject("Particle").AddComponent<Image>();
                image.transform.SetParent(transform, false);
                image.sprite = ParticleSprite;
                image.color = ParticleColorsArray[Random.Range(0, ParticleColorsArray.Length)];
                particles.Add(new Particle { Image = image });
            }
        }
    }
}
