/*
 * After the camera renders, draws immediate-mode GL geometry: points as thin line pairs, and
 * corners as a thick textured path. Each corners segment becomes a quad 2*halfWidth wide, inset by
 * halfWidth at both ends. Each interior corner gets a square quad whose UVs pick a bend piece from
 * the texture. The UV tables assume straight pieces in the texture's upper half and bends in the
 * lower half.
 */
using UnityEngine;

public class LineDrawer : MonoBehaviour {

	private enum Dir
	{
		None, Right, Left, Up, Down
	}
	/// <summary>
	/// A move at or below this counts as no movement; such a segment draws nothing and leaves
	/// curDir as it was.
	/// </summary>
	private const float EPSILON = 0.0001f;
	public Color lineColor = Color.red;
	public Material lineMaterial;
	public Vector2[] points;
	public Material cornerMaterial;
	public Vector2[] corners;
	public float halfWidth = 0.2f;
	/// <summary>
	/// Each UV table holds four u,v rows in drawQuad vertex order. uvNone is a sentinel compared by
	/// reference, so drawQuad skips any quad given it.
	/// </summary>
	private float[,] uvNone;
	private float[,] uvHorizontal;
	private float[,] uvVertical;
	private float[,] uvCorner0;
	private float[,] uvCorner1;
	private float[,] uvCorner2;
	private float[,] uvCorner3;


	void Awake()
	{
		uvNone = new float[4,2];
		uvHorizontal = new float[,]{ {0, 0.5f}, {1, 0.5f}, {1, 1f}, {0, 1} };
		uvVertical = new float[,]{ {0, 1f}, {0, 0.5f}, {1, 0.5f}, {1, 1} };
		uvCorner0 = new float[,]{ {0, 0.5f}, {0, 0}, {1, 0}, {1, 0.5f} };
		uvCorner1 = new float[,]{ {1, 0.5f}, {0, 0.5f}, {0, 0}, {1, 0} };
		uvCorner2 = new float[,]{ {1, 0}, {1, 0.5f}, {0, 0.5f}, {0, 0} };
		uvCorner3 = new float[,]{ {0, 0}, {1, 0}, {1, 0.5f}, {0, 0.5f} };
	}
	
	void OnPreRender() {
	}
	
	void OnPostRender() {
		if (points != null && points.Length > 1) {
			lineMaterial.SetPass(0);
			GL.Begin(GL.LINES);
			GL.Color(lineColor);
			// GL.LINES joins vertices in pairs, 0-1 and 2-3, so an odd last point is not drawn.
			for (int i=0; i<points.Length; i++) {
				GL.Vertex3(points[i].x, points[i].y, 0);
			} 
			GL.End();
		}
		float w = halfWidth;
		if (corners != null && corners.Length > 1) {
			cornerMaterial.SetPass(0);
			GL.Begin(GL.QUADS);
			Dir curDir = Dir.None;
			Dir lastDir = Dir.None;

			for (int i=0; i<corners.Length-1; i++) {		// corners.Length-1 => quad.Length
				// Example: (0,0) to (2,0) with halfWidth 0.2 gives a quad from x 0.2 to 1.8 and y
				// -0.2 to 0.2, which leaves the ends for the corner squares.
				if (corners[i+1].x - corners[i].x > EPSILON) {		// right
					curDir = Dir.Right;
					drawQuad(corners[i].x+w, corners[i].y-w,
				             corners[i+1].x-w, corners[i+1].y-w,
				             corners[i+1].x-w, corners[i+1].y+w,
				             corners[i].x+w, corners[i].y+w, getHorizontalUv(corners[i+1].x-corners[i].x));
				}
				else if (corners[i].x - corners[i+1].x > EPSILON) {		// left
					curDir = Dir.Left;
					drawQuad(corners[i+1].x+w, corners[i+1].y-w,
					         corners[i].x-w, corners[i].y-w,
					         corners[i].x-w, corners[i].y+w,
					         corners[i+1].x+w, corners[i+1].y+w, getHorizontalUv(corners[i].x-corners[i+1].x));
				}
				else if (corners[i+1].y - corners[i].y > EPSILON) {		// up
					curDir = Dir.Up;
					drawQuad(corners[i].x-w, corners[i].y+w,
					         corners[i].x+w, corners[i].y+w,
					         corners[i+1].x+w, corners[i+1].y-w,
					         corners[i+1].x-w, corners[i+1].y-w, getVerticalUv(corners[i+1].y-corners[i].y));
				}
				else if (corners[i].y - corners[i+1].y > EPSILON) {		// down
					curDir = Dir.Down;
					drawQuad(corners[i+1].x-w, corners[i+1].y+w,
					         corners[i+1].x+w, corners[i+1].y+w,
					         corners[i].x+w, corners[i].y-w,
					         corners[i].x-w, corners[i].y-w, getVerticalUv(corners[i].y-corners[i+1].y));
				}
				// Interior points only: the square at corners[i] uses the incoming lastDir and the
				// new curDir, and the path ends get no cap.
				if (i != 0) {
					drawQuad(corners[i].x-w, corners[i].y-w,
					         corners[i].x+w, corners[i].y-w,
					         corners[i].x+w, corners[i].y+w,
					         corners[i].x-w, corners[i].y+w, getCornerUv(curDir, lastDir));
				}
				lastDir = curDir;
			}
			GL.End();
		}
	}


	private float[,] getHorizontalUv(float delta)
	{
		// The texture repeats once per 2*halfWidth along the segment: with delta 2 and halfWidth
		// 0.2, uv is 4 across the 1.6-long quad. A segment no longer than 2*halfWidth is skipped.
		float uv = delta/(2f*halfWidth)- 1f;
		if (uv <= 0) {
			return uvNone;
		}
		
		// Cloned so that the shared table is not scaled.
		float[,] uvs = (float[,]) uvHorizontal.Clone();
		uvs[1,0] *= uv;
		uvs[2,0] *= uv;
		
		return uvs;
	}

	private float[,] getVerticalUv(float delta)
	{
		float uv = delta/(2f*halfWidth)- 1f;
		if (uv <= 0) {
			return uvNone;
		}

		float[,] uvs = (float[,]) uvVertical.Clone();
		// In uvVertical the u axis runs along the segment, so vertices 2 and 3 carry the scale.
		uvs[2,0] *= uv;
		uvs[3,0] *= uv;

		return uvs;
	}

	private float[,] getCornerUv(Dir dir, Dir lastDir)
	{
		float[,] uvs;
		// No turn, or no previous direction, returns a straight piece. A reversal matches no bend
		// and returns uvNone, so no square is drawn.
		if (lastDir == Dir.None || lastDir==dir) {
			if (dir == Dir.Right || dir == Dir.Left) {
				return uvHorizontal;
			}else {
				return uvVertical;
			}
		}
		else if (lastDir==Dir.Right && dir==Dir.Up
		         || lastDir==Dir.Down && dir==Dir.Left) {
			uvs = uvCorner1;
		}
		else if (lastDir==Dir.Right && dir==Dir.Down
			     || lastDir==Dir.Up && dir==Dir.Left) {
			uvs = uvCorner2;
		}
		else if (lastDir==Dir.Left && dir==Dir.Up
			     || lastDir==Dir.Down && dir==Dir.Right) {
			uvs = uvCorner0;
		}
		else if (lastDir==Dir.Left && dir==Dir.Down
			     || lastDir==Dir.Up && dir==Dir.Right) {
			uvs = uvCorner3;
		}
		else {
			uvs = uvNone;
		}
		
		return uvs;
	}
	
	private void drawQuad(float x0, float y0, float x1, float y1, float x2, float y2, float x3, float y3, float[,] uv)
	{
		if (uv != uvNone) {
			GL.TexCoord2(uv[0,0], uv[0,1]);
			GL.Vertex3(x0, y0, 0);
			GL.TexCoord2(uv[1,0], uv[1,1]);
			GL.Vertex3(x1, y1, 0);
			GL.TexCoord2(uv[2,0], uv[2,1]);
			GL.Vertex3(x2, y2, 0);
			GL.TexCoord2(uv[3,0], uv[3,1]);
			GL.Vertex3(x3, y3, 0);
		}
	}
	
}
