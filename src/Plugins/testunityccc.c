/*
 * The native 2D filter that ZENVIZA_Kalman and TEST5 load: a Kalman filter with a constant
 * velocity model (state x, y, vx, vy). Its state lives in the caller's 64-float block, so each
 * block is a filter of its own. The covariance starts as P_gain times identity and the measurement
 * noise is R_gain times identity, so the x and y axes never mix and each keeps its own 2x2 block:
 *   parameter[axis*8 + 0..4] = position, velocity, P[0][0], P[0][1], P[1][1]  (axis 0 is x, 1 is y)
 *   parameter[16] = measurement noise, parameter[17] = process noise (an acceleration variance)
 */
#define MEASUREMENT_NOISE 16
#define PROCESS_NOISE 17

/* Large enough that a vehicle fed its own next step picks up its speed within about a second. */
static const float process_noise = 10000.0f;

void Kalmaninit(float pos_x, float pos_y, float R_gain, float P_gain, float dt, float* parameter)
{
    float start[2] = { pos_x, pos_y };
    (void)dt; /* every filter step is given its own dt */
    for (int axis = 0; axis < 2; axis++) {
        float* s = parameter + axis * 8;
        s[0] = start[axis];
        s[1] = 0.0f;
        s[2] = P_gain;
        s[3] = 0.0f;
        s[4] = P_gain;
    }
    parameter[MEASUREMENT_NOISE] = R_gain;
    parameter[PROCESS_NOISE] = process_noise;
}

/* Predicts one axis over dt, then corrects it with the measured position z. */
static float filter_axis(float* s, float z, float dt, float r, float q)
{
    float p00 = s[2] + 2.0f * dt * s[3] + dt * dt * s[4] + q * dt * dt * dt * dt / 4.0f;
    float p01 = s[3] + dt * s[4] + q * dt * dt * dt / 2.0f;
    float p11 = s[4] + q * dt * dt;
    float position = s[0] + s[1] * dt;
    float k0 = p00 / (p00 + r);
    float k1 = p01 / (p00 + r);
    float innovation = z - position;
    s[0] = position + k0 * innovation;
    s[1] = s[1] + k1 * innovation;
    s[2] = (1.0f - k0) * p00;
    s[3] = (1.0f - k0) * p01;
    s[4] = p11 - k1 * p01;
    return s[0];
}

void kalmanfilter(float pos_x, float pos_y, float dt, float* out_pos_x, float* out_pos_y, float* parameter)
{
    float r = parameter[MEASUREMENT_NOISE];
    float q = parameter[PROCESS_NOISE];
    out_pos_x[0] = filter_axis(parameter, pos_x, dt, r, q);
    out_pos_y[0] = filter_axis(parameter + 8, pos_y, dt, r, q);
}
