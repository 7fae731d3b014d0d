/*
 * Pushes preview islands back along z the farther they sit from the camera along x, and hides
 * those far away; the owner must call Update each frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TORLAVAN.Student.View
{
    public class PreviewIslandsOffsetter
    {
        private Camera camera;
        private List<GameObject> islands;

        private float nearDistance = 140;
        private float farDistance = 232;
        private float islandSpacing = 140f;

        public PreviewIslandsOffsetter(Camera camera, List<GameObject> islands, float islandSpacing = 140f, float nearDistance = 140, float farDistance = 232)
        {
            this.camera = camera;
            this.islands = islands;

            this.nearDistance = nearDistance;
            this.farDistance = farDistance;
            this.islandSpacing = islandSpacing;
        }

        public void Update()
        {
            for( int i = 0; i < islands.Count; i++ )
            {
                GameObject go = islands[i];

                if( go == null )
                {
                    continue;
                }

                // Horizontal distance counted in island spacings: with spacing 140, an island 70
                // units away gives 0.5.
                float distance = Mathf.Abs( go.transform.position.x - camera.transform.position.x ) / islandSpacing;

                // Beyond two and a half spacings the island is hidden; null entries were skipped
                // above.
                if( distance > 2.5f )
                {
                    go.SetActive( false );
                }
                else
                {
                    distance = Mathf.Clamp( distance, 0, 1 );
                    // Clamped distance 0 gives nearDistance and 1 or more gives farDistance; 0.5
                    // gives 140 + 0.5 × 92 = 186 with the defaults.
                    float zDistance = Mathf.Lerp( nearDistance, farDistance, distance );
                    Vector3 pos = go.transform.position;

                    pos.z = zDistance;
                    go.transform.position = pos;
                    go.SetActive( true );
                }
            }
        }
    }
}
