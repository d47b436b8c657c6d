// Stand-in for aw.core.dll, the native audio engine that aw.engine.dll wraps, together with its
// drivers (drivers/aw.driver.*.dll) and its filter plug-ins (filters/rta.dll, ir.dll, pde.dll),
// none of which can be had here. Built with g++ as libaw.core.so; aw.engine.dll.config maps the
// wrapper's DllImport of "aw.core.dll" to it under Mono.
//
// It exports GetEngine/ReleaseEngine and serves the objects in the layout of
// aw.engine/src/aw/engine/NativeInterfaces.cs: each object starts with a table of Cdecl function
// pointers in the order of its managed interface's methods (the extended interface's first; an
// event is a Set...Callback slot). Strings are UTF-16.
//
// What it serves: an engine for any driver path whose file name starts with "aw.driver." (no file
// is read); one driver, "standin"; after OpenDriver one capture device, "in1", of 2 channels; the
// sample formats "048000", "04800016" and "04800024" (48 kHz; ASIO's native 32 bit, 16, 24 bit);
// filter libraries recognised by file name:
//   rta  1 input.  p.bands (I4 1..3: 1/1, 1/3, 1/6 octave), p.average (I4 0..3: averaging over
//        1, 2, 4, 8 spectra), p.rta1 (F8, one level in dBFS per band, 20 Hz..20 kHz), reported
//        every 4096 samples from a Hann-windowed 8192-point spectrum.
//   ir   1 input.  p.trigger (B1), p.ires1 (F8, 1152 levels in dB on a log grid 20 Hz..20 kHz,
//        relative to the mean level): after the trigger is set true, 32768 samples are averaged
//        into a spectrum (Welch), reported once, and the trigger returns to false.
//   pde  1 input, up to 2.  p.trigger (B1), p.delay (F8, samples by which input 2 lags input 1,
//        from the peak of their cross-correlation), p.counterphase1 and p.counterphase2 (B1, the
//        input's largest peak is negative): from 8192 samples of both inputs after the trigger,
//        reported once.
// After Start a worker thread runs in real time, one buffer (GetBufferSize frames) at a time: a
// selected capture device generates its signal, wires carry it to filter inputs, filters compute,
// and parameter callbacks fire outside the engine's lock. The generated signal: Gaussian noise
// (0.02 rms) plus a 0.5 pulse every 100 ms, through a peaking filter (1 kHz, +6 dB, Q 1), is
// channel 1; channel 2 is channel 1 delayed by 24 samples and inverted. Both are quantized to the
// selected format's bits.

#include <algorithm>
#include <atomic>
#include <chrono>
#include <cmath>
#include <complex>
#include <cstdint>
#include <cstring>
#include <functional>
#include <mutex>
#include <random>
#include <string>
#include <thread>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))
#define SLOT(f) reinterpret_cast<void*>(f)

typedef std::u16string ustr;
typedef std::vector<std::function<void()>> Calls;

static ustr u(const std::string& s) { return ustr(s.begin(), s.end()); }

struct Engine;

// IId: GetId, GetName. Every object but the engine and the driver list starts so.
struct Obj {
    void* const* vtbl;
    ustr id, name;
};

struct Block;

enum { CHANNEL_INPUT = 0, CHANNEL_OUTPUT = 1 };

struct Channel : Obj {
    Block* block;
    int type;
    std::vector<double> samples;  // an output's current buffer, an input's samples not yet used
    bool wired = false;
};

enum Kind { CAPTURE, RTA, IR, PDE };

// IBlock: + SetName. Capture devices and filters.
struct Block : Obj {
    Engine* engine;
    Kind kind;
    std::vector<Channel*> inputs, outputs;
    int in_def, in_min, in_max, out_def, out_min, out_max;
    void* graph_notification = nullptr;
};

struct SampleFormat : Obj {
    int rate, bits;
};

struct Capture : Block {
    bool selected = false;
    std::mt19937 random{12345};
    std::normal_distribution<double> noise{0.0, 0.02};
    long pulse = 0;
    double x1 = 0, x2 = 0, y1 = 0, y2 = 0;
    std::vector<double> delay = std::vector<double>(24, 0.0);
    size_t delay_pos = 0;
};

struct FilterLibrary : Obj {
    Engine* engine;
    Kind kind;
    ustr version, path;
};

struct Filter;

struct Parameter : Obj {
    Filter* filter;
    ustr description, label, type, options;
    bool writable;
    int min, max;
    std::vector<int> rank;
    std::vector<unsigned char> data;
    void* changed = nullptr;
    void* typed_changed = nullptr;
};

struct Filter : Block {
    FilterLibrary* library;
    std::vector<Parameter*> parameters;
    std::vector<double> averaged;               // rta
    std::vector<double> collected[2];           // ir, pde
};

struct Wire : Obj {
    Block* source;
    Channel* source_channel;
    Block* sink;
    Channel* sink_channel;
};

struct DriverList {
    void* const* vtbl;
    std::vector<ustr> ids, names;
};

struct Engine {
    void* const* vtbl;
    ustr driver;
    std::recursive_mutex lock;
    bool open = false;
    std::vector<SampleFormat*> formats;
    SampleFormat* format = nullptr;
    std::vector<Capture*> captures;
    std::vector<FilterLibrary*> libraries;
    std::vector<Filter*> filters;
    std::vector<Wire*> wires;
    int buffersize = 480;
    std::thread worker;
    std::atomic<bool> running{false};
    long long counter = 0;
    int next_id = 1;
    void* synch = nullptr;
    void* driver_notification = nullptr;
    void* graph_notification = nullptr;
};

typedef std::lock_guard<std::recursive_mutex> Lock;

static int size_of(const ustr& type) {
    if (type == u"B1" || type == u"I1" || type == u"U1") return 1;
    if (type == u"I2" || type == u"U2") return 2;
    if (type == u"F8" || type == u"I8" || type == u"U8") return 8;
    return 4;
}

static int count_of(const std::vector<int>& rank) {
    int n = 1;
    for (int r : rank) n *= r;
    return n;
}

// ---- IId, IBlock --------------------------------------------------------------------------

static const char16_t* GetId(Obj* o) { return o->id.c_str(); }
static const char16_t* GetName(Obj* o) { return o->name.c_str(); }
static int SetName(Obj* o, const char16_t* name) {
    if (!name) return -1;
    o->name = name;
    return 0;
}

// ---- IChannel -----------------------------------------------------------------------------

static int ChannelGetType(Channel* c) { return c->type; }
static int ChannelGetIndex(Channel* c) {
    auto& list = c->type == CHANNEL_INPUT ? c->block->inputs : c->block->outputs;
    return (int)(std::find(list.begin(), list.end(), c) - list.begin());
}
static Block* ChannelGetBlock(Channel* c) { return c->block; }

static void* const channel_vtbl[] = {
    SLOT(GetId), SLOT(GetName), SLOT(ChannelGetType), SLOT(ChannelGetIndex), SLOT(ChannelGetBlock),
};

static Channel* new_channel(Block* b, int type) {
    auto& list = type == CHANNEL_INPUT ? b->inputs : b->outputs;
    Channel* c = new Channel();
    c->vtbl = channel_vtbl;
    c->block = b;
    c->type = type;
    int n = (int)list.size() + 1;
    c->id = u((type == CHANNEL_INPUT ? "in" : "ch") + std::to_string(n));
    c->name = u((type == CHANNEL_INPUT ? "Input " : "Channel ") + std::to_string(n));
    list.push_back(c);
    return c;
}

// ---- channel lists of a block ---------------------------------------------------------------

static int channel_index(std::vector<Channel*>& list, const char16_t* id) {
    for (size_t i = 0; i < list.size(); i++)
        if (id && list[i]->id == id) return (int)i;
    return -1;
}

static Channel* channel_at(std::vector<Channel*>& list, int index) {
    return index >= 0 && index < (int)list.size() ? list[index] : nullptr;
}

static int add_channel(Block* b, int type) {
    Lock g(b->engine->lock);
    auto& list = type == CHANNEL_INPUT ? b->inputs : b->outputs;
    if ((int)list.size() >= (type == CHANNEL_INPUT ? b->in_max : b->out_max)) return -1;
    new_channel(b, type);
    return 0;
}

static int remove_channel(Block* b, int type, int index) {
    Lock g(b->engine->lock);
    auto& list = type == CHANNEL_INPUT ? b->inputs : b->outputs;
    if (index < 0 || index >= (int)list.size() || list[index]->wired) return -1;
    if ((int)list.size() <= (type == CHANNEL_INPUT ? b->in_min : b->out_min)) return -1;
    delete list[index];
    list.erase(list.begin() + index);
    return 0;
}

// ---- ICapture -----------------------------------------------------------------------------

static int CapGetOutputChannelCount(Block* b) { return (int)b->outputs.size(); }
static int CapGetOutputChannelDef(Block* b) { return b->out_def; }
static int CapGetOutputChannelMin(Block* b) { return b->out_min; }
static int CapGetOutputChannelMax(Block* b) { return b->out_max; }
static int CapGetOutputChannelIndex(Block* b, const char16_t* id) { return channel_index(b->outputs, id); }
static Channel* CapGetOutputChannelAt(Block* b, int index) { return channel_at(b->outputs, index); }
static Channel* CapGetOutputChannelById(Block* b, const char16_t* id) { return channel_at(b->outputs, channel_index(b->outputs, id)); }
static int CapAddOutputChannel(Block* b) { return add_channel(b, CHANNEL_OUTPUT); }
static int CapRemoveOutputChannelById(Block* b, const char16_t* id) { return remove_channel(b, CHANNEL_OUTPUT, channel_index(b->outputs, id)); }
static int CapRemoveOutputChannelAt(Block* b, int index) { return remove_channel(b, CHANNEL_OUTPUT, index); }
static unsigned char CapIsSelected(Capture* c) { return c->selected ? 1 : 0; }
static void SetBlockGraphNotificationCallback(Block* b, void* callback) { b->graph_notification = callback; }

static void* const capture_vtbl[] = {
    SLOT(GetId), SLOT(GetName), SLOT(SetName),
    SLOT(CapGetOutputChannelCount), SLOT(CapGetOutputChannelDef), SLOT(CapGetOutputChannelMin),
    SLOT(CapGetOutputChannelMax), SLOT(CapGetOutputChannelIndex), SLOT(CapGetOutputChannelAt),
    SLOT(CapGetOutputChannelById), SLOT(CapAddOutputChannel), SLOT(CapRemoveOutputChannelById),
    SLOT(CapRemoveOutputChannelAt), SLOT(CapIsSelected), SLOT(SetBlockGraphNotificationCallback),
};

// One buffer of the generated signal into the capture's output channels.
static void generate(Capture* c, int frames, const SampleFormat* f) {
    // Peaking filter, 1 kHz, +6 dB, Q 1 (bilinear transform).
    double A = std::pow(10.0, 6.0 / 40.0), w0 = 2 * M_PI * 1000.0 / f->rate;
    double alpha = std::sin(w0) / 2.0, cw = std::cos(w0), a0 = 1 + alpha / A;
    double b0 = (1 + alpha * A) / a0, b1 = -2 * cw / a0, b2 = (1 - alpha * A) / a0;
    double a1 = -2 * cw / a0, a2 = (1 - alpha / A) / a0;
    double step = f->bits < 32 ? std::ldexp(1.0, 1 - f->bits) : 0;
    long period = f->rate / 10;
    for (Channel* ch : c->outputs) ch->samples.assign(frames, 0.0);
    for (int n = 0; n < frames; n++) {
        double x = c->noise(c->random) + (c->pulse == 0 ? 0.5 : 0.0);
        c->pulse = (c->pulse + 1) % period;
        double y = b0 * x + b1 * c->x1 + b2 * c->x2 - a1 * c->y1 - a2 * c->y2;
        c->x2 = c->x1; c->x1 = x; c->y2 = c->y1; c->y1 = y;
        double late = c->delay[c->delay_pos];
        c->delay[c->delay_pos] = y;
        c->delay_pos = (c->delay_pos + 1) % c->delay.size();
        double out[2] = {y, -late};
        for (size_t k = 0; k < c->outputs.size() && k < 2; k++)
            c->outputs[k]->samples[n] = step > 0 ? std::round(out[k] / step) * step : out[k];
    }
}

// ---- ISampleFormat ------------------------------------------------------------------------

static int SfGetSampleRate(SampleFormat* f) { return f->rate; }
static int SfGetBitsPerSample(SampleFormat* f) { return f->bits; }

static void* const sampleformat_vtbl[] = {
    SLOT(GetId), SLOT(GetName), SLOT(SfGetSampleRate), SLOT(SfGetBitsPerSample),
};

// ---- IParameter ---------------------------------------------------------------------------

static const char16_t* ParGetDescription(Parameter* p) { return p->description.c_str(); }
static const char16_t* ParGetLabel(Parameter* p) { return p->label.c_str(); }
static const char16_t* ParGetBaseType(Parameter* p) { return p->type.c_str(); }
static int ParGetRank(Parameter* p, int* rank, int size) {
    Lock g(p->filter->engine->lock);
    for (int i = 0; i < size && i < (int)p->rank.size(); i++) rank[i] = p->rank[i];
    return (int)p->rank.size();
}
static const char16_t* ParGetOptions(Parameter* p) { return p->options.c_str(); }

static bool in_range(Parameter* p, const unsigned char* value) {
    if (p->type != u"I4") return true;
    int v;
    std::memcpy(&v, value, 4);
    return v >= p->min && v <= p->max;
}

static int ParSetValues(Parameter* p, const void* rawdata, int size) {
    Lock g(p->filter->engine->lock);
    int es = size_of(p->type);
    if (!p->writable || !rawdata || size != count_of(p->rank)) return -1;
    for (int i = 0; i < size; i++)
        if (!in_range(p, (const unsigned char*)rawdata + i * es)) return -1;
    std::memcpy(p->data.data(), rawdata, size * es);
    return 0;
}

static int ParGetValues(Parameter* p, void* rawdata, int size) {
    Lock g(p->filter->engine->lock);
    int count = count_of(p->rank);
    if (rawdata) std::memcpy(rawdata, p->data.data(), std::min(size, count) * size_of(p->type));
    return count;
}

static void ParSetValueChangedCallback(Parameter* p, void* callback) {
    Lock g(p->filter->engine->lock);
    p->changed = callback;
}

// The flat position of the value at indexes (d of them, one per dimension), or -1.
static int flat_index(Parameter* p, const int* indexes, int d) {
    if (d == 0) return 0;
    if (d != (int)p->rank.size() || !indexes) return -1;
    int flat = 0;
    for (int k = 0; k < d; k++) {
        if (indexes[k] < 0 || indexes[k] >= p->rank[k]) return -1;
        flat = flat * p->rank[k] + indexes[k];
    }
    return flat;
}

static int ParSetValue(Parameter* p, const void* value, const int* indexes, int d) {
    Lock g(p->filter->engine->lock);
    int i = flat_index(p, indexes, d), es = size_of(p->type);
    if (!p->writable || i < 0 || !in_range(p, (const unsigned char*)value)) return -1;
    std::memcpy(p->data.data() + i * es, value, es);
    return 0;
}

static int ParGetValue(Parameter* p, void* value, const int* indexes, int d) {
    Lock g(p->filter->engine->lock);
    int i = flat_index(p, indexes, d), es = size_of(p->type);
    if (i < 0) return -1;
    std::memcpy(value, p->data.data() + i * es, es);
    return 0;
}

static void ParSetValueTypedChangedCallback(Parameter* p, void* callback) {
    Lock g(p->filter->engine->lock);
    p->typed_changed = callback;
}

static void* const parameter_vtbl[] = {
    SLOT(GetId), SLOT(GetName), SLOT(ParGetDescription), SLOT(ParGetLabel), SLOT(ParGetBaseType),
    SLOT(ParGetRank), SLOT(ParGetOptions), SLOT(ParSetValues), SLOT(ParGetValues),
    SLOT(ParSetValueChangedCallback), SLOT(ParSetValue), SLOT(ParGetValue),
    SLOT(ParSetValueTypedChangedCallback),
};

static Parameter* new_parameter(Filter* f, const char* id, const char* name, const char* type,
                                bool writable, int count, const char* description, const char* options = "") {
    Parameter* p = new Parameter();
    p->vtbl = parameter_vtbl;
    p->filter = f;
    p->id = u(id);
    p->name = u(name);
    p->label = u(name);
    p->type = u(type);
    p->description = u(description);
    p->options = u(options);
    p->writable = writable;
    p->min = 0;
    p->max = 0;
    p->rank = {count};
    p->data.assign(count * size_of(p->type), 0);
    f->parameters.push_back(p);
    return p;
}

template <class T> static void fire_typed(void* fn, const std::vector<unsigned char>& data, const std::vector<int>& rank) {
    std::vector<int> indexes(rank.size());
    for (int i = 0; i < count_of(rank); i++) {
        for (int k = (int)rank.size() - 1, r = i; k >= 0; r /= rank[k], k--) indexes[k] = r % rank[k];
        T value;
        std::memcpy(&value, data.data() + i * sizeof(T), sizeof(T));
        ((void (*)(T, int*, int))fn)(value, indexes.data(), (int)indexes.size());
    }
}

// Stores the filter's new values (count of them, as one dimension) and queues the callbacks.
static void publish(Parameter* p, const void* values, int count, Calls& calls) {
    p->rank = {count};
    p->data.assign((const unsigned char*)values, (const unsigned char*)values + count * size_of(p->type));
    void* changed = p->changed;
    void* typed = p->typed_changed;
    ustr id = p->id, type = p->type;
    std::vector<unsigned char> data = p->data;
    std::vector<int> rank = p->rank;
    calls.push_back([=]() mutable {
        if (changed) ((void (*)(const char16_t*, void*, int))changed)(id.c_str(), data.data(), count);
        if (!typed) return;
        if (type == u"B1") fire_typed<bool>(typed, data, rank);
        else if (type == u"F4") fire_typed<float>(typed, data, rank);
        else if (type == u"F8") fire_typed<double>(typed, data, rank);
        else if (type == u"I1") fire_typed<int8_t>(typed, data, rank);
        else if (type == u"I2") fire_typed<int16_t>(typed, data, rank);
        else if (type == u"I8") fire_typed<int64_t>(typed, data, rank);
        else if (type == u"U1") fire_typed<uint8_t>(typed, data, rank);
        else if (type == u"U2") fire_typed<uint16_t>(typed, data, rank);
        else if (type == u"U4") fire_typed<uint32_t>(typed, data, rank);
        else if (type == u"U8") fire_typed<uint64_t>(typed, data, rank);
        else fire_typed<int32_t>(typed, data, rank);
    });
}

template <class T> static T value_of(Parameter* p) {
    T v;
    std::memcpy(&v, p->data.data(), sizeof(T));
    return v;
}

// ---- signal analysis ----------------------------------------------------------------------

static void fft(std::vector<std::complex<double>>& a) {
    size_t n = a.size();
    for (size_t i = 1, j = 0; i < n; i++) {
        size_t bit = n >> 1;
        for (; j & bit; bit >>= 1) j ^= bit;
        j ^= bit;
        if (i < j) std::swap(a[i], a[j]);
    }
    for (size_t len = 2; len <= n; len <<= 1) {
        std::complex<double> w(std::cos(-2 * M_PI / len), std::sin(-2 * M_PI / len));
        for (size_t i = 0; i < n; i += len) {
            std::complex<double> wn(1);
            for (size_t k = 0; k < len / 2; k++, wn *= w) {
                std::complex<double> x = a[i + k], y = a[i + k + len / 2] * wn;
                a[i + k] = x + y;
                a[i + k + len / 2] = x - y;
            }
        }
    }
}

// Mean square per bin (0..n/2) of n samples from x, Hann-windowed; the bins sum to the mean
// square of the signal.
static std::vector<double> spectrum(const double* x, size_t n) {
    std::vector<std::complex<double>> a(n);
    double wsum = 0;
    for (size_t i = 0; i < n; i++) {
        double w = 0.5 - 0.5 * std::cos(2 * M_PI * i / n);
        a[i] = x[i] * w;
        wsum += w * w;
    }
    fft(a);
    std::vector<double> p(n / 2 + 1);
    for (size_t j = 0; j <= n / 2; j++)
        p[j] = std::norm(a[j]) / (wsum * n) * (j == 0 || j == n / 2 ? 1 : 2);
    return p;
}

static double db(double power) { return 10 * std::log10(std::max(power, 1e-20)); }

static const size_t RTA_SIZE = 8192, IR_SIZE = 8192, IR_LENGTH = 32768, IR_POINTS = 1152, PDE_LENGTH = 8192;

static void process_rta(Filter* f, const SampleFormat* sf, Calls& calls) {
    std::vector<double>& in = f->inputs[0]->samples;
    int per_octave[] = {1, 3, 6};
    int n = per_octave[value_of<int32_t>(f->parameters[0]) - 1];
    double a = 1.0 / (1 << value_of<int32_t>(f->parameters[1]));
    while (in.size() >= RTA_SIZE) {
        std::vector<double> p = spectrum(in.data(), RTA_SIZE);
        in.erase(in.begin(), in.begin() + RTA_SIZE / 2);
        double bin = (double)sf->rate / RTA_SIZE, half = std::pow(2.0, 0.5 / n);
        int first = (int)std::ceil(n * std::log2(20.0 / half / 1000.0));
        int last = (int)std::floor(n * std::log2(20000.0 * half / 1000.0));
        std::vector<double> levels;
        for (int k = first; k <= last; k++) {
            double fc = 1000.0 * std::pow(2.0, (double)k / n), lo = fc / half, hi = fc * half, power = 0;
            // Each bin covers [j - 1/2, j + 1/2] bins; it adds the part that lies in the band.
            for (int j = std::max(0, (int)(lo / bin) - 1); j <= (int)(hi / bin) + 1 && j < (int)p.size(); j++) {
                double overlap = std::min(hi, (j + 0.5) * bin) - std::max(lo, (j - 0.5) * bin);
                if (overlap > 0) power += p[j] * overlap / bin;
            }
            levels.push_back(power);
        }
        if (f->averaged.size() != levels.size()) f->averaged = levels;
        for (size_t k = 0; k < levels.size(); k++) {
            f->averaged[k] += a * (levels[k] - f->averaged[k]);
            levels[k] = db(f->averaged[k]);
        }
        publish(f->parameters[2], levels.data(), (int)levels.size(), calls);
    }
}

static void trigger_done(Filter* f, Calls& calls) {
    bool off = false;
    publish(f->parameters[0], &off, 1, calls);
    f->collected[0].clear();
    f->collected[1].clear();
}

static void process_ir(Filter* f, const SampleFormat* sf, Calls& calls) {
    std::vector<double>& in = f->inputs[0]->samples;
    std::vector<double>& x = f->collected[0];
    if (!value_of<bool>(f->parameters[0])) {
        x.clear();
        return;
    }
    x.insert(x.end(), in.begin(), in.end());
    if (x.size() < IR_LENGTH) return;
    std::vector<double> p(IR_SIZE / 2 + 1, 0.0);
    int segments = 0;
    for (size_t start = 0; start + IR_SIZE <= IR_LENGTH; start += IR_SIZE / 2, segments++) {
        std::vector<double> s = spectrum(x.data() + start, IR_SIZE);
        for (size_t j = 0; j < p.size(); j++) p[j] += s[j];
    }
    double bin = (double)sf->rate / IR_SIZE, mean = 0;
    int used = 0;
    for (size_t j = 0; j < p.size(); j++) {
        p[j] /= segments;
        if (j * bin >= 20 && j * bin <= 20000) mean += p[j], used++;
    }
    mean /= used;
    std::vector<double> response(IR_POINTS);
    for (size_t i = 0; i < IR_POINTS; i++) {
        double pos = 20.0 * std::pow(1000.0, (double)i / (IR_POINTS - 1)) / bin;
        size_t j = (size_t)pos;
        double t = pos - j;
        response[i] = db((p[j] * (1 - t) + p[std::min(j + 1, p.size() - 1)] * t) / mean);
    }
    publish(f->parameters[1], response.data(), (int)IR_POINTS, calls);
    trigger_done(f, calls);
}

static bool counterphase(const std::vector<double>& x) {
    size_t peak = 0;
    for (size_t n = 1; n < x.size(); n++)
        if (std::fabs(x[n]) > std::fabs(x[peak])) peak = n;
    return x[peak] < 0;
}

static void process_pde(Filter* f, Calls& calls) {
    if (!value_of<bool>(f->parameters[0]) || f->inputs.size() < 2) {
        f->collected[0].clear();
        f->collected[1].clear();
        return;
    }
    for (int k = 0; k < 2; k++)
        f->collected[k].insert(f->collected[k].end(), f->inputs[k]->samples.begin(), f->inputs[k]->samples.end());
    std::vector<double>&x0 = f->collected[0], &x1 = f->collected[1];
    if (x0.size() < PDE_LENGTH || x1.size() < PDE_LENGTH) return;
    x0.resize(PDE_LENGTH);
    x1.resize(PDE_LENGTH);
    int range = (int)PDE_LENGTH / 4, lag = 0;
    double best = -1;
    for (int l = -range; l <= range; l++) {
        double r = 0;
        for (int n = std::max(0, -l); n < (int)PDE_LENGTH && n + l < (int)PDE_LENGTH; n++) r += x0[n] * x1[n + l];
        if (std::fabs(r) > best) best = std::fabs(r), lag = l;
    }
    double delay = lag;
    bool cp1 = counterphase(x0), cp2 = counterphase(x1);
    publish(f->parameters[1], &delay, 1, calls);
    publish(f->parameters[2], &cp1, 1, calls);
    publish(f->parameters[3], &cp2, 1, calls);
    trigger_done(f, calls);
}

// ---- the worker ---------------------------------------------------------------------------

static void run(Engine* e) {
    auto next = std::chrono::steady_clock::now();
    while (e->running) {
        Calls calls;
        int frames;
        double rate;
        {
            Lock g(e->lock);
            frames = e->buffersize;
            rate = e->format->rate;
            for (Capture* c : e->captures)
                if (c->selected) generate(c, frames, e->format);
            for (Wire* w : e->wires)
                if (w->source->kind == CAPTURE && ((Capture*)w->source)->selected)
                    w->sink_channel->samples.insert(w->sink_channel->samples.end(),
                                                   w->source_channel->samples.begin(), w->source_channel->samples.end());
            for (Filter* f : e->filters) {
                if (f->kind == RTA) process_rta(f, e->format, calls);
                if (f->kind == IR) process_ir(f, e->format, calls);
                if (f->kind == PDE) process_pde(f, calls);
                if (f->kind != RTA)
                    for (Channel* c : f->inputs) c->samples.clear();
            }
            e->counter += frames;
            if (e->synch) {
                void* synch = e->synch;
                long long counter = e->counter;
                calls.push_back([=]() { ((void (*)(long long))synch)(counter); });
            }
        }
        for (auto& call : calls) call();
        next += std::chrono::microseconds((long long)(frames * 1e6 / rate));
        std::this_thread::sleep_until(next);
    }
}

// ---- IFilter, IFilterLibrary, IWire, IDriverList --------------------------------------------

static int release_filter(Engine* e, Filter* f);
static int remove_library(Engine* e, FilterLibrary* l);
static int destroy_wire(Engine* e, Wire* w);

static void FilRelease(Filter* f) { release_filter(f->engine, f); }
static const char16_t* FilGetLibraryId(Filter* f) { return f->library->id.c_str(); }
static const char16_t* FilGetLibraryName(Filter* f) { return f->library->name.c_str(); }
static const char16_t* FilGetLibraryVersion(Filter* f) { return f->library->version.c_str(); }
static int FilGetInputChannelCount(Block* b) { return (int)b->inputs.size(); }
static int FilGetInputChannelDef(Block* b) { return b->in_def; }
static int FilGetInputChannelMin(Block* b) { return b->in_min; }
static int FilGetInputChannelMax(Block* b) { return b->in_max; }
static int FilGetInputChannelIndex(Block* b, const char16_t* id) { return channel_index(b->inputs, id); }
static Channel* FilGetInputChannelAt(Block* b, int index) { return channel_at(b->inputs, index); }
static Channel* FilGetInputChannelById(Block* b, const char16_t* id) { return channel_at(b->inputs, channel_index(b->inputs, id)); }
static int FilAddInputChannel(Block* b) { return add_channel(b, CHANNEL_INPUT); }
static int FilRemoveInputChannel(Block* b) { return remove_channel(b, CHANNEL_INPUT, (int)b->inputs.size() - 1); }
static int FilRemoveOutputChannel(Block* b) { return remove_channel(b, CHANNEL_OUTPUT, (int)b->outputs.size() - 1); }
static int FilGetParameterCount(Filter* f) { return (int)f->parameters.size(); }
static Parameter* FilGetParameterById(Filter* f, const char16_t* id) {
    for (Parameter* p : f->parameters)
        if (id && p->id == id) return p;
    return nullptr;
}
static Parameter* FilGetParameterAt(Filter* f, int index) {
    return index >= 0 && index < (int)f->parameters.size() ? f->parameters[index] : nullptr;
}

static void* const filter_vtbl[] = {
    SLOT(GetId), SLOT(GetName), SLOT(SetName), SLOT(FilRelease),
    SLOT(FilGetLibraryId), SLOT(FilGetLibraryName), SLOT(FilGetLibraryVersion),
    SLOT(FilGetInputChannelCount), SLOT(FilGetInputChannelDef), SLOT(FilGetInputChannelMin),
    SLOT(FilGetInputChannelMax), SLOT(FilGetInputChannelIndex), SLOT(FilGetInputChannelAt),
    SLOT(FilGetInputChannelById), SLOT(FilAddInputChannel), SLOT(FilRemoveInputChannel),
    SLOT(CapGetOutputChannelCount), SLOT(CapGetOutputChannelDef), SLOT(CapGetOutputChannelMin),
    SLOT(CapGetOutputChannelMax), SLOT(CapGetOutputChannelIndex), SLOT(CapGetOutputChannelAt),
    SLOT(CapGetOutputChannelById), SLOT(CapAddOutputChannel), SLOT(FilRemoveOutputChannel),
    SLOT(FilGetParameterCount), SLOT(FilGetParameterById), SLOT(FilGetParameterAt),
    SLOT(SetBlockGraphNotificationCallback),
};

static void LibRelease(FilterLibrary* l) { remove_library(l->engine, l); }
static const char16_t* LibGetVersion(FilterLibrary* l) { return l->version.c_str(); }
static const char16_t* LibGetPath(FilterLibrary* l) { return l->path.c_str(); }

static void* const filterlibrary_vtbl[] = {
    SLOT(GetId), SLOT(GetName), SLOT(SetName), SLOT(LibRelease), SLOT(LibGetVersion), SLOT(LibGetPath),
};

static void WireRelease(Wire* w) { destroy_wire(((Block*)w->sink)->engine, w); }
static Block* WireGetSource(Wire* w) { return w->source; }
static Channel* WireGetSourceChannel(Wire* w) { return w->source_channel; }
static Block* WireGetSink(Wire* w) { return w->sink; }
static Channel* WireGetSinkChannel(Wire* w) { return w->sink_channel; }

static void* const wire_vtbl[] = {
    SLOT(GetId), SLOT(GetName), SLOT(WireRelease), SLOT(WireGetSource), SLOT(WireGetSourceChannel),
    SLOT(WireGetSink), SLOT(WireGetSinkChannel),
};

static void DlRelease(DriverList* l) { delete l; }
static int DlGetDriverCount(DriverList* l) { return (int)l->ids.size(); }
static const char16_t* DlGetDriverId(DriverList* l, int i) { return i >= 0 && i < (int)l->ids.size() ? l->ids[i].c_str() : nullptr; }
static const char16_t* DlGetDriverName(DriverList* l, int i) { return i >= 0 && i < (int)l->names.size() ? l->names[i].c_str() : nullptr; }

static void* const driverlist_vtbl[] = {
    SLOT(DlRelease), SLOT(DlGetDriverCount), SLOT(DlGetDriverId), SLOT(DlGetDriverName),
};

// ---- IEngine ------------------------------------------------------------------------------

template <class T> static T* find(std::vector<T*>& list, const char16_t* id) {
    for (T* o : list)
        if (id && o->id == id) return o;
    return nullptr;
}

template <class T> static T* at(std::vector<T*>& list, int index) {
    return index >= 0 && index < (int)list.size() ? list[index] : nullptr;
}

// The file name of a path without folder and extension: ".../filters/rta.dll" gives "rta".
static std::string base_name(const char16_t* path) {
    std::string s(path, path + std::char_traits<char16_t>::length(path));
    s = s.substr(s.find_last_of("/\\") + 1);
    return s.substr(0, s.rfind('.'));
}

static int destroy_wire(Engine* e, Wire* w) {
    Lock g(e->lock);
    auto it = std::find(e->wires.begin(), e->wires.end(), w);
    if (it == e->wires.end()) return -1;
    w->sink_channel->wired = false;
    w->sink_channel->samples.clear();
    e->wires.erase(it);
    delete w;
    return 0;
}

// Wires that start or end at the block go with it.
static void destroy_wires_of(Engine* e, Block* b) {
    for (size_t i = e->wires.size(); i-- > 0;)
        if (e->wires[i]->source == b || e->wires[i]->sink == b) destroy_wire(e, e->wires[i]);
}

static void delete_block(Block* b) {
    for (Channel* c : b->inputs) delete c;
    for (Channel* c : b->outputs) delete c;
}

static int release_filter(Engine* e, Filter* f) {
    Lock g(e->lock);
    auto it = std::find(e->filters.begin(), e->filters.end(), f);
    if (it == e->filters.end()) return -1;
    destroy_wires_of(e, f);
    e->filters.erase(it);
    for (Parameter* p : f->parameters) delete p;
    delete_block(f);
    delete f;
    return 0;
}

static int remove_library(Engine* e, FilterLibrary* l) {
    Lock g(e->lock);
    auto it = std::find(e->libraries.begin(), e->libraries.end(), l);
    if (it == e->libraries.end()) return -1;
    for (size_t i = e->filters.size(); i-- > 0;)
        if (e->filters[i]->library == l) release_filter(e, e->filters[i]);
    e->libraries.erase(it);
    delete l;
    return 0;
}

static int EngStop(Engine* e) {
    if (!e->running) return -1;
    e->running = false;
    e->worker.join();
    return 0;
}

static int EngCloseDriver(Engine* e) {
    if (!e->open) return -1;
    if (e->running) EngStop(e);
    Lock g(e->lock);
    for (Capture* c : e->captures) {
        destroy_wires_of(e, c);
        delete_block(c);
        delete c;
    }
    e->captures.clear();
    e->format = nullptr;
    e->open = false;
    return 0;
}

static void EngRelease(Engine* e) {
    if (e->running) EngStop(e);
    if (e->open) EngCloseDriver(e);
    while (!e->libraries.empty()) remove_library(e, e->libraries.back());
    while (!e->filters.empty()) release_filter(e, e->filters.back());
    for (SampleFormat* f : e->formats) delete f;
    delete e;
}

static DriverList* EngGetDriverList(Engine* e) {
    DriverList* l = new DriverList();
    l->vtbl = driverlist_vtbl;
    l->ids.push_back(u"standin");
    l->names.push_back(u"Stand-in driver (" + e->driver + u")");
    return l;
}

static int EngOpenDriver(Engine* e, const char16_t* id) {
    Lock g(e->lock);
    if (e->open || !id || ustr(id) != u"standin") return -1;
    Capture* c = new Capture();
    c->vtbl = capture_vtbl;
    c->engine = e;
    c->kind = CAPTURE;
    c->id = u"in1";
    c->name = u"Stand-in capture";
    c->in_def = c->in_min = c->in_max = 0;
    c->out_def = c->out_min = c->out_max = 2;
    new_channel(c, CHANNEL_OUTPUT);
    new_channel(c, CHANNEL_OUTPUT);
    e->captures.push_back(c);
    e->open = true;
    return 0;
}

static int EngGetInputDeviceCount(Engine* e) { return (int)e->captures.size(); }
static int EngGetOutputDeviceCount(Engine*) { return 0; }
static Capture* EngGetInputDeviceById(Engine* e, const char16_t* id) { return find(e->captures, id); }
static Capture* EngGetInputDeviceAt(Engine* e, int index) { return at(e->captures, index); }
static void* EngGetOutputDeviceById(Engine*, const char16_t*) { return nullptr; }
static void* EngGetOutputDeviceAt(Engine*, int) { return nullptr; }

static int EngSelectInputDevice(Engine* e, const char16_t* id) {
    Lock g(e->lock);
    Capture* c = find(e->captures, id);
    if (!c || !e->format) return -1;
    c->selected = true;
    return 0;
}

static int EngReleaseInputDevice(Engine* e, const char16_t* id) {
    Lock g(e->lock);
    Capture* c = find(e->captures, id);
    if (!c) return -1;
    c->selected = false;
    return 0;
}

// The stand-in driver has no render devices and a fixed set of capture devices.
static int EngNoDevice(Engine*, const char16_t*) { return -1; }
static int EngCreateDevice(Engine*, const char16_t*, const char16_t*, int, int, int) { return -1; }

static int EngGetSampleFormatCount(Engine* e) { return (int)e->formats.size(); }
static SampleFormat* EngGetSampleFormatById(Engine* e, const char16_t* id) { return find(e->formats, id); }
static SampleFormat* EngGetSampleFormatAt(Engine* e, int index) { return at(e->formats, index); }
static SampleFormat* EngQuerySampleFormat(Engine* e) { return e->format; }

static int EngSelectSampleFormat(Engine* e, const char16_t* id) {
    Lock g(e->lock);
    SampleFormat* f = find(e->formats, id);
    if (!e->open || !f || e->running) return -1;
    e->format = f;
    return 0;
}

static int EngGetBufferSize(Engine* e) { return e->buffersize; }

static int EngSetBufferSize(Engine* e, int buffersize) {
    Lock g(e->lock);
    if (buffersize < 16 || buffersize > 8192 || e->running) return -1;
    e->buffersize = buffersize;
    return 0;
}

static int EngStart(Engine* e) {
    Lock g(e->lock);
    if (!e->open || !e->format || e->running) return -1;
    e->running = true;
    e->worker = std::thread(run, e);
    return 0;
}

static void EngSetSynchCallback(Engine* e, void* cb) { Lock g(e->lock); e->synch = cb; }
static void EngSetDriverNotificationCallback(Engine* e, void* cb) { Lock g(e->lock); e->driver_notification = cb; }
static void EngSetGraphNotificationCallback(Engine* e, void* cb) { Lock g(e->lock); e->graph_notification = cb; }

static int EngGetFilterLibraryCount(Engine* e) { return (int)e->libraries.size(); }
static FilterLibrary* EngGetFilterLibraryById(Engine* e, const char16_t* id) { return find(e->libraries, id); }
static FilterLibrary* EngGetFilterLibraryAt(Engine* e, int index) { return at(e->libraries, index); }

static int kind_of(const char16_t* path) {
    if (!path) return -1;
    std::string name = base_name(path);
    return name == "rta" ? RTA : name == "ir" ? IR : name == "pde" ? PDE : -1;
}

static int EngTestFilterLibrary(Engine*, const char16_t* path) { return kind_of(path) < 0 ? -1 : 0; }

static int EngAddFilterLibrary(Engine* e, const char16_t* path) {
    Lock g(e->lock);
    int kind = kind_of(path);
    if (kind < 0) return -1;
    ustr id = u(base_name(path));
    if (find(e->libraries, id.c_str())) return 0;
    FilterLibrary* l = new FilterLibrary();
    l->vtbl = filterlibrary_vtbl;
    l->engine = e;
    l->kind = (Kind)kind;
    l->id = id;
    l->name = kind == RTA ? u"Real-time analyser" : kind == IR ? u"Frequency response" : u"Delay and polarity";
    l->version = u"1.0";
    l->path = path;
    e->libraries.push_back(l);
    return 0;
}

static int EngRemoveFilterLibraryById(Engine* e, const char16_t* id) {
    Lock g(e->lock);
    FilterLibrary* l = find(e->libraries, id);
    return l ? remove_library(e, l) : -1;
}

static int EngRemoveFilterLibraryAt(Engine* e, int index) {
    Lock g(e->lock);
    FilterLibrary* l = at(e->libraries, index);
    return l ? remove_library(e, l) : -1;
}

static int EngGetFilterCount(Engine* e) { return (int)e->filters.size(); }
static Filter* EngGetFilterAt(Engine* e, int index) { return at(e->filters, index); }
static Filter* EngGetFilterById(Engine* e, const char16_t* id) { return find(e->filters, id); }

static Filter* EngQueryFilter(Engine* e, const char16_t* libraryid) {
    Lock g(e->lock);
    FilterLibrary* l = find(e->libraries, libraryid);
    if (!l) return nullptr;
    Filter* f = new Filter();
    f->vtbl = filter_vtbl;
    f->engine = e;
    f->kind = l->kind;
    f->library = l;
    f->id = l->id + u"." + u(std::to_string(e->next_id++));
    f->name = l->name;
    f->in_def = f->in_min = 1;
    f->in_max = l->kind == PDE ? 2 : 1;
    f->out_def = f->out_min = f->out_max = 0;
    new_channel(f, CHANNEL_INPUT);
    if (l->kind == RTA) {
        Parameter* bands = new_parameter(f, "p.bands", "Bands", "I4", true, 1, "Bands per octave", "1=1/1 octave;2=1/3 octave;3=1/6 octave");
        bands->min = 1;
        bands->max = 3;
        int third = 2;
        std::memcpy(bands->data.data(), &third, 4);
        Parameter* average = new_parameter(f, "p.average", "Average", "I4", true, 1, "Spectra averaged: 1, 2, 4 or 8", "0;1;2;3");
        average->max = 3;
        new_parameter(f, "p.rta1", "Levels", "F8", false, 0, "Level per band in dBFS");
    } else {
        new_parameter(f, "p.trigger", "Trigger", "B1", true, 1, "Set true to measure once");
        if (l->kind == IR) {
            new_parameter(f, "p.ires1", "Response", "F8", false, 0, "Response in dB, 20 Hz to 20 kHz on a log grid");
        } else {
            new_parameter(f, "p.delay", "Delay", "F8", false, 1, "Samples by which input 2 lags input 1");
            new_parameter(f, "p.counterphase1", "Counterphase 1", "B1", false, 1, "Input 1 is inverted");
            new_parameter(f, "p.counterphase2", "Counterphase 2", "B1", false, 1, "Input 2 is inverted");
        }
    }
    e->filters.push_back(f);
    return f;
}

static int EngReleaseFilter(Engine* e, const char16_t* id) {
    Lock g(e->lock);
    Filter* f = find(e->filters, id);
    return f ? release_filter(e, f) : -1;
}

static int EngGetWireCount(Engine* e) { return (int)e->wires.size(); }
static Wire* EngGetWireAt(Engine* e, int index) { return at(e->wires, index); }
static Wire* EngGetWireById(Engine* e, const char16_t* id) { return find(e->wires, id); }

// Source: a capture device or filter of this engine; sink: one of its filters. A null channel
// is the source's first channel or the sink's first free input.
static Wire* EngCreateWire(Engine* e, Block* source, Channel* source_channel, Block* sink, Channel* sink_channel) {
    Lock g(e->lock);
    bool known = (source && source->kind == CAPTURE && std::find(e->captures.begin(), e->captures.end(), source) != e->captures.end())
                 || std::find(e->filters.begin(), e->filters.end(), source) != e->filters.end();
    if (!known || !sink || std::find(e->filters.begin(), e->filters.end(), sink) == e->filters.end()) return nullptr;
    if (!source_channel && !source->outputs.empty()) source_channel = source->outputs[0];
    if (!sink_channel)
        for (Channel* c : sink->inputs)
            if (!c->wired) { sink_channel = c; break; }
    if (!source_channel || !sink_channel || source_channel->block != source || source_channel->type != CHANNEL_OUTPUT
        || sink_channel->block != sink || sink_channel->type != CHANNEL_INPUT || sink_channel->wired) return nullptr;
    Wire* w = new Wire();
    w->vtbl = wire_vtbl;
    w->id = u("w" + std::to_string(e->next_id++));
    w->name = source->name + u"." + source_channel->name + u" -> " + sink->name + u"." + sink_channel->name;
    w->source = source;
    w->source_channel = source_channel;
    w->sink = sink;
    w->sink_channel = sink_channel;
    sink_channel->wired = true;
    e->wires.push_back(w);
    return w;
}

static int EngDestroyWire(Engine* e, const char16_t* id) {
    Lock g(e->lock);
    Wire* w = find(e->wires, id);
    return w ? destroy_wire(e, w) : -1;
}

static void* const engine_vtbl[] = {
    SLOT(EngRelease), SLOT(EngGetDriverList), SLOT(EngOpenDriver), SLOT(EngCloseDriver),
    SLOT(EngGetInputDeviceCount), SLOT(EngGetOutputDeviceCount),
    SLOT(EngGetInputDeviceById), SLOT(EngGetInputDeviceAt), SLOT(EngGetOutputDeviceById), SLOT(EngGetOutputDeviceAt),
    SLOT(EngSelectInputDevice), SLOT(EngReleaseInputDevice), SLOT(EngNoDevice), SLOT(EngNoDevice),
    SLOT(EngCreateDevice), SLOT(EngNoDevice), SLOT(EngCreateDevice), SLOT(EngNoDevice),
    SLOT(EngGetSampleFormatCount), SLOT(EngGetSampleFormatById), SLOT(EngGetSampleFormatAt),
    SLOT(EngQuerySampleFormat), SLOT(EngSelectSampleFormat), SLOT(EngGetBufferSize), SLOT(EngSetBufferSize),
    SLOT(EngStart), SLOT(EngStop),
    SLOT(EngSetSynchCallback), SLOT(EngSetDriverNotificationCallback), SLOT(EngSetGraphNotificationCallback),
    SLOT(EngGetFilterLibraryCount), SLOT(EngGetFilterLibraryById), SLOT(EngGetFilterLibraryAt),
    SLOT(EngTestFilterLibrary), SLOT(EngAddFilterLibrary), SLOT(EngRemoveFilterLibraryById), SLOT(EngRemoveFilterLibraryAt),
    SLOT(EngGetFilterCount), SLOT(EngGetFilterAt), SLOT(EngGetFilterById), SLOT(EngQueryFilter), SLOT(EngReleaseFilter),
    SLOT(EngGetWireCount), SLOT(EngGetWireAt), SLOT(EngGetWireById),
    SLOT(EngCreateWire), SLOT(EngCreateWire), SLOT(EngCreateWire), SLOT(EngCreateWire),
    SLOT(EngDestroyWire),
};

// ---- exports ------------------------------------------------------------------------------

EXPORT Engine* GetEngine(const char16_t* driverpath) {
    if (!driverpath || base_name(driverpath).rfind("aw.driver.", 0) != 0) return nullptr;
    Engine* e = new Engine();
    e->vtbl = engine_vtbl;
    e->driver = u(base_name(driverpath));
    const struct { const char* id; const char* name; int bits; } formats[] = {
        {"048000", "48000 Hz", 32}, {"04800016", "48000 Hz 16 bit", 16}, {"04800024", "48000 Hz 24 bit", 24},
    };
    for (auto& d : formats) {
        SampleFormat* f = new SampleFormat();
        f->vtbl = sampleformat_vtbl;
        f->id = u(d.id);
        f->name = u(d.name);
        f->rate = 48000;
        f->bits = d.bits;
        e->formats.push_back(f);
    }
    return e;
}

EXPORT void ReleaseEngine(Engine* e) {
    if (e) EngRelease(e);
}
