/*
 * Builds sector meshes in the XZ plane around the local origin. CreateSector makes a flat fan: a
 * center vertex plus arc points spread evenly from -angle/2 to +angle/2, with directions from
 * VectorUtils.GetVectorFromAngle. CreateSectorVolume makes a band between startRadius and
 * endRadius with height above and below the plane, and falls back to the flat fan when the
 * thickness is about zero. CreateSectorVolumeByAngle derives that thickness from an angle. UV
 * arrays are allocated but left at zero.
 */
using UnityEngine;

namespace Telranex
{
    public class MeshUtils
    {
        // angle должен быть больше 0
        // arcPointsCount минимум 2
        public static Mesh CreateSector(float angle, float radius, int arcPointsCount)
        {
            // The count is raised rather than rejected, so any input yields at least one triangle.
            if (arcPointsCount < 2)
                arcPointsCount = 2;

            var mesh = new Mesh();

            var vertsCount = arcPointsCount + 1; // arcPointsCount + центр сектора
            var vertices = new Vector3[vertsCount];
            var uv = new Vector2[vertsCount];
            // There is room for vertsCount triangles, but the loop writes arcPointsCount - 1 of
            // them. The remaining two stay (0,0,0), which covers no area.
            var triangles = new int[vertsCount * 3];

            var currentAngle = -angle / 2;
            // Example: angle 90 with 3 points gives a step of 45, so the arc points sit at -45, 0
            // and 45.
            var angleStep = angle / (arcPointsCount - 1);

            vertices[0] = Vector3.zero;
            var triangleIndex = 0;

            for (var i = 0; i < arcPointsCount; i++)
            {
                // Считаем следующие точки
                var vertIndex = i + 1;

                vertices[vertIndex] = VectorUtils.GetVectorFromAngle(currentAngle, VectorUtils.Vector2Plane.XZ) * radius;

                // Создаем треугольники
                if (i > 0)
                {
                    // Добавляем треугольник, состоящий из центральной точки и 2 следующих точек
                    triangles[triangleIndex + 0] = 0; // center vert
                    triangles[triangleIndex + 1] = vertIndex - 1;
                    triangles[triangleIndex + 2] = vertIndex;
                    triangleIndex += 3;
                }

                currentAngle += angleStep; // следующий шаг по углу
            }

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;

            return mesh;
        }

        public static Mesh CreateSectorVolumeByAngle(float angle, float startRadius, float endRadius, int arcPointsCount, float thicknessAngle = 0f)
        {
            // Chord height of the angle at the outer radius. endRadius 10 and 10 degrees give 2 *
            // 10 * tan 5°, about 1.75. The default of 0 gives 0, which means a flat sector.
            var largerArcThickness = endRadius * Mathf.Tan(thicknessAngle / 2 * Mathf.Deg2Rad) * 2;
            return CreateSectorVolume(angle, startRadius, endRadius, arcPointsCount, largerArcThickness);
        }

        public static Mesh CreateSectorVolume(float angle, float startRadius, float endRadius, int arcPointsCount, float largerArcThickness = 0f)
        {
            if (Mathf.Approximately(largerArcThickness, 0f))
            {
                return CreateSector(angle, endRadius, arcPointsCount);
            }

            // Scales with radius so both arcs span the same angle. startRadius 5, endRadius 10 and
            // thickness 2 give 1.
            var smallerArcThickness = startRadius / endRadius * largerArcThickness;

            if (arcPointsCount < 2)
                arcPointsCount = 2;

            var mesh = new Mesh();

            // Each arc point gets four vertices in this order: inner bottom, inner top, outer
            // bottom, outer top. Each one lies its thickness below or above the plane.
            var vertsCount = arcPointsCount * 4;
            var vertices = new Vector3[vertsCount];
            // Starts at -1 so the first AddVert writes index 0. After that, it always names the
            // last vertex written.
            var vertexIndex = -1;
            var uv = new Vector2[vertsCount];
            // Two start-cap triangles, six per later arc step and two end-cap triangles. Three
            // points give (2 * 6 + 4) * 3 = 48 indices, which fills the array exactly.
            var trianglesCount = ((arcPointsCount - 1) * 6 + 4) * 3;
            var triangles = new int[trianglesCount];

            var currentAngle = -angle / 2;
            var angleStep = angle / (arcPointsCount - 1);

            vertices[0] = Vector3.zero;
            vertices[1] = Vector3.zero;

            var triangleIndex = 0;

            void AddTriangle(int vert1, int vert2, int vert3, ref int curTriangleIndex)
            {
                triangles[curTriangleIndex + 0] = vert1;
                triangles[curTriangleIndex + 1] = vert2;
                triangles[curTriangleIndex + 2] = vert3;
                curTriangleIndex += 3;
            }

            void AddVert(Vector3 vertex)
            {
                vertexIndex++;
                vertices[vertexIndex] = vertex;
            }

            for (var i = 0; i < arcPointsCount; i++)
            {
                var direction = VectorUtils.GetVectorFromAngle(currentAngle, VectorUtils.Vector2Plane.XZ);

                var startPos = direction * startRadius;
                AddVert(startPos - Vector3.up * smallerArcThickness);
                AddVert(startPos + Vector3.up * smallerArcThickness);

                var endPos = direction * endRadius;
                AddVert(endPos - Vector3.up * largerArcThickness);
                AddVert(endPos + Vector3.up * largerArcThickness);

                // если это верхний и нижний треугольник внешнего видимого полигона или это сегмент боковой грани, то нужно провести триангуляцию
                if (i == 0)
                {
                    // vertexIndex is 3 here. Triangles (1,0,2) and (1,2,3) form the face at the
                    // start angle, joining the inner and outer edges.
                    AddTriangle(vertexIndex - 2, vertexIndex - 3, vertexIndex - 1, ref triangleIndex);
                    AddTriangle(vertexIndex - 2, vertexIndex - 1, vertexIndex, ref triangleIndex);
                }
                else
                {
                    // мы обходим часовой стрелкой

                    AddTriangle(vertexIndex - 6, vertexIndex - 4, vertexIndex, ref triangleIndex);
                    // Here vertexIndex - 3 to vertexIndex is the current group of four and
                    // vertexIndex - 7 to vertexIndex - 4 the previous one. This call and the one
                    // above form the top face between the two arc steps.
                    AddTriangle(vertexIndex - 6, vertexIndex, vertexIndex - 2, ref triangleIndex);

                    AddTriangle(vertexIndex - 2, vertexIndex - 3, vertexIndex - 7, ref triangleIndex);
                    // Inner wall, built from the inner bottom and top vertices of both steps.
                    AddTriangle(vertexIndex - 2, vertexIndex - 7, vertexIndex - 6, ref triangleIndex);

                    AddTriangle(vertexIndex - 4, vertexIndex - 5, vertexIndex - 1, ref triangleIndex);
                    // Outer wall along the far arc. No bottom face is built.
                    AddTriangle(vertexIndex - 4, vertexIndex - 1, vertexIndex, ref triangleIndex);
                }

                currentAngle += angleStep; // следующий шаг по углу
            }

            // и триангулируем верх последюего сегмента объемной полоски, который показывает, где именно игрок стоит на вылеченном расстоянии
            AddTriangle(vertexIndex, vertexIndex - 1, vertexIndex - 3, ref triangleIndex);
            // Together with the call above, this closes the band at the last angle from its last
            // four vertices, mirroring the start face.
            AddTriangle(vertexIndex, vertexIndex - 3, vertexIndex - 2, ref triangleIndex);

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;

            return mesh;
        }
    }
}
