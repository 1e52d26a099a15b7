/*
 * Draws a quadratic Bezier arc from start through controlPoint's pull to end into the line
 * renderer as segmentCount points; Hide clears the line.
 */
using UnityEngine;

public class PlayerForceArc : MonoBehaviour
{
    private Boot _boot;
    private Player _player;
    
    public LineRenderer lineRenderer;
    public int segmentCount = 50;
    public float arcHeightFactor = 0.8f;
    
    public Transform start;
    public Transform controlPoint;
    public Transform end;

    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        _player = player;
    }
    
    public void RefreshArc()
    {
        Vector3[] points = CalculateQuadraticBezierCurve(start.position, controlPoint.position, end.position, segmentCount);
        lineRenderer.positionCount = segmentCount;
        lineRenderer.SetPositions(points);
    }

    private Vector3[] CalculateQuadraticBezierCurve(Vector3 start, Vector3 control, Vector3 end, int segments)
    {
        Vector3[] points = new Vector3[segments];
        for (int i = 0; i < segments; i++)
        {
            // t runs evenly from 0 to 1, so the first and last points land exactly on start and
            // end; with 50 segments the step is 1/49.
            float t = (float)i / (segments - 1);
            points[i] = CalculateQuadraticBezierPoint(t, start, control, end);
        }
        return points;
    }

    Vector3 CalculateQuadraticBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
    {
        float u = 1 - t;
        float tt = t * t;
        // B(t) = (1−t)²·p0 + 2(1−t)t·p1 + t²·p2; at t = 0.5 this gives 0.25·p0 + 0.5·p1 + 0.25·p2.
        return u * u * p0 + 2 * u * t * p1 + tt * p2;
    }
    
    public void Hide()
    {
        lineRenderer.positionCount = 0;
    }
}
