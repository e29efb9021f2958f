/*
 * Solves projectile motion using the static gravity value. The static Solve methods derive
 * distance, flight time, speed, angle or peak height from the other values. The instance
 * properties solve a value lazily once its inputs are set, cache it, and return 0 before that.
 * Setters only store; they do not clear values already cached, so inputs should be set before
 * results are read. FindLaunchVelocity converts two points and an elevation in degrees into a
 * launch velocity.
 */
using System;
using UnityEngine;

public class Parabola
{
    /// <summary>
    /// The solvers read this public field. Changing it later does not clear results already cached.
    /// </summary>
    public float yDisplacement;

    /// <summary>
    /// Set only by the constructor, so the null checks on it always pass.
    /// </summary>
    Nullable<float> _yDisplacement = null;

    Nullable<float> _distance = null;
    Nullable<float> _flightTime = null;
    Nullable<float> _speed = null;
    Nullable<float> _angle = null;
    Nullable<float> _maximumHeight = null;

    public Parabola(float yDisplacement)
    {
        _yDisplacement = this.yDisplacement = yDisplacement;
    }

    public float distance
    {
        get
        {
            if (_distance == null)
            {
                // Uses the cached or set angle and speed. For example, after the angle and speed
                // setters, the first read solves and caches the distance.
                if (_angle == null || _speed == null || _yDisplacement == null)
                {
                    return 0.0f;
                }
                _distance = SolveDistance(angle, speed, yDisplacement);
            }
            return _distance.Value;
        }
        set
        {
            _distance = value;
        }
    }

    /**
     * @param angle [radians]
     */
    public static float SolveDistance(float angle, float speed, float yDisplacement)
    {
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);
        // Mathf.Sqrt of a negative value gives NaN, which is then cached.
        return speed * cos / gravity * (speed * sin + Mathf.Sqrt(speed * speed * (sin * sin) + 2 * gravity * yDisplacement));
    }

    public float flightTime
    {
        get
        {
            if (_flightTime == null)
            {
                if (_angle == null || _yDisplacement == null || _speed == null)
                {
                    return 0.0f;
                }
                _flightTime = SolveFlightTime(angle, yDisplacement, speed);
            }
            return _flightTime.Value;
        }
        set
        {
            _flightTime = value;
        }
    }

    /**
     * @param angle [radians]
     */
    public static float SolveFlightTime(float angle, float yDisplacement, float speed)
    {
        float sin = Mathf.Sin(angle);
        // Shares the square-root term with SolveDistance. Distance equals speed times cos(angle)
        // times this time.
        return speed * sin / gravity + Mathf.Sqrt(speed * speed * (sin * sin) + 2 * gravity * yDisplacement) / gravity;
    }

    public float speed
    {
        get
        {
            if (_speed == null)
            {
                // Needs angle and distance to be set or cached already, for example from the angle
                // and distance setters.
                if (_angle == null || _yDisplacement == null || _distance == null)
                {
                    return 0.0f;
                }
                _speed = SolveSpeed(angle, yDisplacement, distance);
            }
            return _speed.Value;
        }
        set
        {
            _speed = value;
        }
    }

    /// <summary>
    /// Read once from Physics.gravity when the class is first used. Unity's default makes it
    /// negative, and later changes to Physics.gravity are not seen.
    /// </summary>
    public static float gravity = Physics.gravity.y;

    /**
     * @param angle [radians]
     */
    public static float SolveSpeed(float angle, float yDisplacement, float distance)
    {
        // This holds the secant, 1 / cos. The result is NaN when the value under the root is
        // negative.
        float cos = 1 / Mathf.Cos(angle);
        float tan = Mathf.Tan(angle);
        return Mathf.Sqrt(gravity * (distance * distance) * (cos * cos) / (2 * yDisplacement - 2 * distance * tan));
    }

    public static float SolveSpeed(float angle, Vector3 displacement)
    {
        return SolveSpeed(angle, displacement.y, displacement.xz().magnitude);
    }

    /**
     * @return [radians]
     */
    public float angle
    {
        get
        {
            // Solved from speed and distance alone; yDisplacement is not used.
            if (_angle == null)
            {
                if (_speed == null || _distance == null)
                {
                    return 0.0f;
                }
                _angle = SolveAngle(speed, distance);
            }
            return _angle.Value;
        }
        set
        {
            _angle = value;
        }
    }

    public static float SolveAngle(float speed, float distance)
    {
        // Mathf.Asin returns NaN when its argument falls outside -1 to 1.
        return 0.5f * Mathf.Asin(gravity * distance / (speed * speed));
    }

    public float maximumHeight
    {
        get
        {
            if (_maximumHeight == null)
            {
                // Needs only angle and speed.
                if (_angle == null || _speed == null)
                {
                    return 0.0f;
                }
                _maximumHeight = SolveMaximumHeight(angle, speed);
            }
            return _maximumHeight.Value;
        }
        set
        {
            _maximumHeight = value;
        }
    }

    /**
     * @param angle [radians]
     */
    public static float SolveMaximumHeight(float angle, float speed)
    {
        float sin = Mathf.Sin(angle);
        return speed * speed * sin * sin / (2.0f * gravity);
    }

    public static Vector3 FindLaunchVelocity(Vector3 start, Vector3 end, float horizonAngle)
    {
        Vector3 displacement = end - start;

        // local coordinate's forward axis
        var horizon = new Vector3(displacement.x, 0, displacement.z);
        // horizonAngle is in degrees, while SolveSpeed expects radians.
        float speed = SolveSpeed(horizonAngle * Mathf.Deg2Rad, displacement.y, horizon.magnitude);

        // Atan2(x, z) measures the heading from +z toward +x. For example, a target straight along
        // +x gives an azimuth of 90.
        float azimuth = Mathf.Atan2(horizon.x, horizon.z) * Mathf.Rad2Deg;
        // A negative X rotation tilts Vector3.forward upward by horizonAngle before it is turned
        // to the azimuth and scaled by speed.
        return Quaternion.Euler(-horizonAngle, azimuth, 0) * Vector3.forward * speed;
    }
}
