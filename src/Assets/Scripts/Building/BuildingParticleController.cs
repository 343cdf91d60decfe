/*
 * Drives the particle systems and spanner meshes under this object: Awake caches them once,
 * EnableParticle restarts every particle system in looping mode and shows the spanner meshes, and
 * DisableParticle stops further looping and hides those meshes.
 */
using System;
using UnityEngine;

public class BuildingParticleController : MonoBehaviour {

    ParticleSystem[] particles;
    MeshRenderer[] mesh_spanner;

    void Awake() {
        particles = GetComponentsInChildren<ParticleSystem> ();

        // Scans every descendant transform; if several are named hangar_spanner, only the last
        // one's renderers are kept, and if none is, mesh_spanner stays null.
        Transform[] trans = GetComponentsInChildren<Transform> ();
        for (int i = 0; i < trans.Length; i++)
            if (trans [i].gameObject.name.Equals ("hangar_spanner"))
                mesh_spanner = trans [i].gameObject.GetComponentsInChildren<MeshRenderer> ();
    }

    // 파티클 작동
    public void EnableParticle () {
        for (int i = 0; i < particles.Length; i++) {
            particles [i].loop = true;

            particles [i].gameObject.SetActive(false);
            particles [i].gameObject.SetActive(true);
            particles [i].Play ();
        }
        if (mesh_spanner != null) {
            for (int i = 0; i < mesh_spanner.Length; i++) {
                mesh_spanner [i].enabled = true;
            }
        }
    }

    // 파티클 비활성화
    public void DisableParticle () {
        for (int i = 0; i < particles.Length; i++) {
            // Only looping is turned off, so running particles finish their current cycle rather
            // than vanishing at once.
            particles [i].loop = false;
        }
        if (mesh_spanner != null) {
            for (int i = 0; i < mesh_spanner.Length; i++) {
                mesh_spanner [i].enabled = false;
            }
        }
    }
}
