#!/usr/bin/env python3
"""Writes the quasi-linear-phase crossover tables that QLPFilter reads as manifest resources
(QLP_{HP,LP}_48_{1,2}.txt, QLP_{HP,LP}_96_1.txt), one line per cutoff of QLPFilter's grid:
the cutoff, then B0 B1 B2 A0 A1 A2 of each section (A0 = 1).

Design: a Butterworth filter of order N (N = 1 or 2) followed by 2N second-order all-pass
sections whose group delay levels the filter's group delay over the decade of pass band next to
the cutoff (0.1..1 fc for a low pass, fc..10 fc for a high pass). The all-pass sections are
fitted once on the analog prototype (cutoff 1 rad/s; least squares on the group delay,
Nelder-Mead), scaled to each cutoff and mapped to z by the bilinear transform prewarped at the
cutoff. So order N takes 1 + 2N sections, as CCrossover.GetAvailableSlopeListByName allows.

Usage: python3 qlp_tables.py   (writes the six files beside this script; plain Python 3)
"""
import math
import os

NFC = 100
F0 = math.log10(20.0)
FN = math.log10(20000.0)


def grid():
    # The same cutoffs as the QLPFilter constructor (Math.Round rounds halves to even, as round does).
    x1 = (FN - F0) / 99
    return [float(round(10 ** (F0 + x1 * i))) for i in range(NFC)]


def butterworth_delay(order, w):
    if order == 1:
        return 1.0 / (1.0 + w * w)
    q = 1.0 / math.sqrt(2.0)
    return (1.0 / q) * (1.0 + w * w) / ((1.0 - w * w) ** 2 + (w / q) ** 2)


def allpass_delay(w0, q, w):
    # (s^2 - (w0/q) s + w0^2) / (s^2 + (w0/q) s + w0^2)
    return 2.0 * (w0 / q) * (w0 * w0 + w * w) / ((w0 * w0 - w * w) ** 2 + (w0 * w / q) ** 2)


def band(high_pass):
    lo, hi = (0.0, 1.0) if high_pass else (-1.0, 0.0)
    return [10 ** (lo + (hi - lo) * k / 199.0) for k in range(200)]


def cost(params, order, points):
    sections = [(math.exp(params[2 * i]), math.exp(params[2 * i + 1])) for i in range(len(params) // 2)]
    delays = [butterworth_delay(order, w) + sum(allpass_delay(w0, q, w) for w0, q in sections) for w in points]
    mean = sum(delays) / len(delays)
    return sum((d - mean) ** 2 for d in delays) / (mean * mean)


def nelder_mead(f, x0, step=0.5, iterations=6000):
    n = len(x0)
    simplex = [list(x0)] + [[x0[j] + (step if j == i else 0.0) for j in range(n)] for i in range(n)]
    values = [f(x) for x in simplex]
    for _ in range(iterations):
        order = sorted(range(n + 1), key=lambda i: values[i])
        simplex = [simplex[i] for i in order]
        values = [values[i] for i in order]
        centroid = [sum(x[j] for x in simplex[:-1]) / n for j in range(n)]
        reflected = [centroid[j] + (centroid[j] - simplex[-1][j]) for j in range(n)]
        fr = f(reflected)
        if fr < values[0]:
            expanded = [centroid[j] + 2.0 * (centroid[j] - simplex[-1][j]) for j in range(n)]
            fe = f(expanded)
            simplex[-1], values[-1] = (expanded, fe) if fe < fr else (reflected, fr)
        elif fr < values[-2]:
            simplex[-1], values[-1] = reflected, fr
        else:
            contracted = [centroid[j] + 0.5 * (simplex[-1][j] - centroid[j]) for j in range(n)]
            fc = f(contracted)
            if fc < values[-1]:
                simplex[-1], values[-1] = contracted, fc
            else:
                simplex = [simplex[0]] + [[simplex[0][j] + 0.5 * (x[j] - simplex[0][j]) for j in range(n)] for x in simplex[1:]]
                values = [values[0]] + [f(x) for x in simplex[1:]]
    best = min(range(n + 1), key=lambda i: values[i])
    return simplex[best], values[best]


def fit_allpass(order, high_pass):
    points = band(high_pass)
    count = 2 * order
    best = None
    # A few starts with the all-pass frequencies spread around the band; the best fit is kept.
    for spread in (0.5, 1.0, 2.0):
        centre = math.log(3.0 if high_pass else 1.0)
        x0 = []
        for i in range(count):
            x0 += [centre + spread * (i - (count - 1) / 2.0) / max(1, count - 1), math.log(0.6)]
        for _ in range(3):
            x0, value = nelder_mead(lambda p: cost(p, order, points), x0)
        if best is None or value < best[1]:
            best = (x0, value)
    params = best[0]
    return [(math.exp(params[2 * i]), math.exp(params[2 * i + 1])) for i in range(count)]


def bilinear(b, a, fs):
    # Analog b[0] s^2 + b[1] s + b[2] over a[0] s^2 + a[1] s + a[2], s = 2 fs (1 - z^-1) / (1 + z^-1).
    k = 2.0 * fs
    nb = [b[0] * k * k + b[1] * k + b[2], 2.0 * (b[2] - b[0] * k * k), b[0] * k * k - b[1] * k + b[2]]
    na = [a[0] * k * k + a[1] * k + a[2], 2.0 * (a[2] - a[0] * k * k), a[0] * k * k - a[1] * k + a[2]]
    return [x / na[0] for x in nb] + [1.0] + [x / na[0] for x in na[1:]]


def sections(order, high_pass, allpass, fc, fs):
    wc = 2.0 * fs * math.tan(math.pi * fc / fs)
    if order == 1:
        b = [0.0, 1.0 / wc, 0.0] if high_pass else [0.0, 0.0, 1.0]
        a = [0.0, 1.0 / wc, 1.0]
    else:
        q = 1.0 / math.sqrt(2.0)
        b = [1.0 / (wc * wc), 0.0, 0.0] if high_pass else [0.0, 0.0, 1.0]
        a = [1.0 / (wc * wc), 1.0 / (q * wc), 1.0]
    result = [bilinear(b, a, fs)]
    for w0, q in allpass:
        w = w0 * wc
        result.append(bilinear([1.0, -w / q, w * w], [1.0, w / q, w * w], fs))
    return result


def main():
    folder = os.path.dirname(os.path.abspath(__file__))
    fits = {}
    for name, order, high_pass, fs in (("QLP_HP_48_1", 1, True, 48000.0), ("QLP_HP_48_2", 2, True, 48000.0),
                                       ("QLP_LP_48_1", 1, False, 48000.0), ("QLP_LP_48_2", 2, False, 48000.0),
                                       ("QLP_HP_96_1", 1, True, 96000.0), ("QLP_LP_96_1", 1, False, 96000.0)):
        if (order, high_pass) not in fits:
            fits[(order, high_pass)] = fit_allpass(order, high_pass)
        lines = []
        for fc in grid():
            values = [x for s in sections(order, high_pass, fits[(order, high_pass)], fc, fs) for x in s]
            lines.append("%d %s" % (fc, " ".join("%.17g" % x for x in values)))
        with open(os.path.join(folder, name + ".txt"), "w", newline="\n") as f:
            f.write("\n".join(lines) + "\n")


if __name__ == "__main__":
    main()
