# Small working replacement for the YM2610 ADPCM encoders the compiler launches (the original
# tools can't be had here). Shared by adpcma_32.exe and ADPCMb_Encode.exe: reads a PCM WAV file and
# writes the encoded sample as <input name>.pcm beside it, two 4-bit codes a byte, high nibble
# first. Each code is the one whose decoded value comes closest to the input.
import os
import wave

# ADPCM-A: 12-bit decoder, 49 steps, played at the fixed 8 MHz / 432 rate.
A_RATE = 18518
A_STEPS = [16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80, 88, 97, 107, 118,
           130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544, 598, 658,
           724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552]
A_INDEX = [-1, -1, -1, -1, 2, 5, 7, 9]
# ADPCM-B (delta-T): 16-bit decoder, step scaled by 1/64ths after each code.
B_SCALE = [57, 57, 57, 57, 77, 102, 128, 153]


def read_mono(path):
    with wave.open(path, 'rb') as w:
        channels, width, rate = w.getnchannels(), w.getsampwidth(), w.getframerate()
        frames = w.readframes(w.getnframes())
    if width not in (1, 2):
        raise SystemExit('only 8 and 16-bit PCM WAV files are read')
    values = [frames[i] - 128 << 8 for i in range(len(frames))] if width == 1 else \
        [int.from_bytes(frames[i:i + 2], 'little', signed=True) for i in range(0, len(frames), 2)]
    return [sum(values[i:i + channels]) // channels for i in range(0, len(values), channels)], rate


def resample(samples, rate, target):
    if rate == target or not samples:
        return samples
    count = max(1, len(samples) * target // rate)
    out = []
    for i in range(count):
        pos = i * rate / target
        j = int(pos)
        nxt = samples[min(j + 1, len(samples) - 1)]
        out.append(int(samples[j] + (nxt - samples[j]) * (pos - j)))
    return out


def choose(acc, target, step, low, high):
    """The code whose decoded value, (2n+1)*step/8 away in the sign's direction, comes closest
    while keeping the accumulator within low..high; where even the smallest code that way leaves
    it, the smallest code the other way."""
    diff = target - acc
    n = max(0, min(7, round((abs(diff) * 8 / step - 1) / 2)))
    sign = 8 if diff < 0 else 0
    while n > 0 and not low <= acc + delta(step, n | sign) <= high:
        n -= 1
    if not low <= acc + delta(step, n | sign) <= high:
        sign ^= 8
    return n | sign


def delta(step, code):
    d = (2 * (code & 7) + 1) * step >> 3
    return -d if code & 8 else d


def encode_a(samples):
    acc, index, codes = 0, 0, []
    for s in samples:
        code = choose(acc, s >> 4, A_STEPS[index], -2048, 2047)
        acc += delta(A_STEPS[index], code)
        index = max(0, min(48, index + A_INDEX[code & 7]))
        codes.append(code)
    return codes


def encode_b(samples):
    acc, step, codes = 0, 127, []
    for target in samples:
        code = choose(acc, target, step, -32768, 32767)
        acc = max(-32768, min(32767, acc + delta(step, code)))
        step = max(127, min(24576, step * B_SCALE[code & 7] >> 6))
        codes.append(code)
    return codes


def write(path, codes):
    if len(codes) % 2:
        codes.append(0)
    data = bytes(codes[i] << 4 | codes[i + 1] for i in range(0, len(codes), 2))
    with open(os.path.splitext(path)[0] + '.pcm', 'wb') as f:
        f.write(data)
