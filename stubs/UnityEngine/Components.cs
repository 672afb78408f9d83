// Stand-in for Unity's audio, mesh, collider and physics types, not the real UnityEngine package.
using System;

namespace UnityEngine;

public class AudioClip : Object
{
    public float length { get; internal set; }
}

public class AudioSource : Behaviour
{
    float startTime;
    bool playing;

    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1;
    public bool loop { get; set; }
    public float time { get; set; }
    public float spatialBlend { get; set; }

    // Playing lasts clip.length seconds of game time, or forever when looping.
    public bool isPlaying => playing && clip != null && (loop || Time.time - startTime < clip.length);

    public void Play()
    {
        Debug.print("play " + clip?.name);
        playing = true;
        startTime = Time.time;
    }

    public void Stop() => playing = false;
}

public class Mesh : Object { }

public class Material : Object { }

public class MeshFilter : Component
{
    public Mesh mesh { get; set; }
}

public class Collider : Component { }

[AttributeUsage(AttributeTargets.Field)]
public class HideInInspector : Attribute { }

public struct RaycastHit
{
    public Collider collider { get; set; }
    public Vector3 point { get; set; }
    public float distance { get; set; }
    public Transform transform => collider != null ? collider.transform : null;
}

public static class Physics
{
    // Hits the nearest active collider whose object's position lies within half a unit of the ray.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
        float maxDistance = float.PositiveInfinity)
    {
        hitInfo = default;
        var dir = direction.normalized;
        foreach (var c in Object.FindObjectsOfType<Collider>())
        {
            var p = c.transform.position;
            float t = Vector3.Dot(p - origin, dir);
            if (t <= 0 || t > maxDistance || (hitInfo.collider != null && t >= hitInfo.distance))
                continue;
            var point = origin + dir * t;
            if ((point - p).sqrMagnitude <= 0.25f)
                hitInfo = new RaycastHit { collider = c, point = point, distance = t };
        }
        return hitInfo.collider != null;
    }
}
