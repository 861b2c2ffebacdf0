// Writes the stand-in model hub's tiny GGUF model: a one-layer llama with a byte vocabulary
// whose weights make it answer every prompt with one flashcard JSON token, then <|im_end|>.
using System.Text;

namespace BrimeVik.StubServer;

public static class TinyModel
{
    private const int Embedding = 16;
    private const int JsonToken = 261;
    private const int EndOfTurnToken = 260;

    /// <summary>The whole reply the model gives, as its one normal token spells it.</summary>
    public const string Reply =
        "{\"questions\":[{\"type\":\"multiple_choice\",\"question\":\"Which gas do plants take in for photosynthesis?\"," +
        "\"choices\":[\"Oxygen\",\"Carbon dioxide\",\"Nitrogen\"],\"answer\":\"Carbon dioxide\"}," +
        "{\"type\":\"text_entry\",\"question\":\"What green pigment captures light?\",\"answer\":\"Chlorophyll\"}]}";

    private const string ChatTemplate =
        "{% for message in messages %}{{'<|im_start|>' + message['role'] + '\\n' + message['content'] + '<|im_end|>' + '\\n'}}{% endfor %}" +
        "{% if add_generation_prompt %}{{ '<|im_start|>assistant\\n' }}{% endif %}";

    public static byte[] Build()
    {
        var tokens = new List<string> { "<unk>", "<s>", "</s>" };
        var types = new List<int> { 2, 3, 3 };
        for (int b = 0; b < 256; b++)
        {
            tokens.Add($"<0x{b:X2}>");
            types.Add(6);
        }
        tokens.AddRange(new[] { "<|im_start|>", "<|im_end|>", Reply.Replace(' ', '\u2581') });
        types.AddRange(new[] { 3, 3, 1 });
        int vocab = tokens.Count;

        var random = new Random(42);
        float[] Small() => Enumerable.Range(0, Embedding * Embedding).Select(_ => (float)(random.NextDouble() - 0.5) * 0.02f).ToArray();
        float[] Ones() => Enumerable.Repeat(1f, Embedding).ToArray();
        var embeddings = new float[Embedding * vocab];
        var output = new float[Embedding * vocab];
        for (int t = 0; t < vocab; t++)
            embeddings[t * Embedding + (t == JsonToken ? 1 : 0)] = 1;
        output[JsonToken * Embedding + 0] = 100;
        output[EndOfTurnToken * Embedding + 1] = 100;

        var tensors = new List<(string Name, long[] Shape, float[] Data)>
        {
            ("token_embd.weight", new long[] { Embedding, vocab }, embeddings),
            ("output.weight", new long[] { Embedding, vocab }, output),
            ("output_norm.weight", new long[] { Embedding }, Ones()),
            ("blk.0.attn_norm.weight", new long[] { Embedding }, Ones()),
            ("blk.0.ffn_norm.weight", new long[] { Embedding }, Ones()),
        };
        // With attn_output and ffn_down all zero, the block adds nothing to the residual, unlike a
        // trained llama layer. So the last token's one-hot embedding alone picks the next token:
        // the reply token after anything else, then end of turn.
        foreach (var name in new[] { "attn_q", "attn_k", "attn_v", "ffn_gate", "ffn_up" })
            tensors.Add(($"blk.0.{name}.weight", new long[] { Embedding, Embedding }, Small()));
        foreach (var name in new[] { "attn_output", "ffn_down" })
            tensors.Add(($"blk.0.{name}.weight", new long[] { Embedding, Embedding }, new float[Embedding * Embedding]));

        using var stream = new MemoryStream();
        using var w = new BinaryWriter(stream);
        void Str(string s) { var bytes = Encoding.UTF8.GetBytes(s); w.Write((ulong)bytes.Length); w.Write(bytes); }
        void U32(string key, uint v) { Str(key); w.Write(4u); w.Write(v); }

        w.Write(Encoding.ASCII.GetBytes("GGUF"));
        w.Write(3u);
        w.Write((ulong)tensors.Count);
        w.Write(17UL);
        Str("general.architecture"); w.Write(8u); Str("llama");
        U32("llama.context_length", 4096);
        U32("llama.embedding_length", Embedding);
        U32("llama.block_count", 1);
        U32("llama.feed_forward_length", Embedding);
        U32("llama.attention.head_count", 1);
        U32("llama.attention.head_count_kv", 1);
        U32("llama.rope.dimension_count", Embedding);
        Str("llama.attention.layer_norm_rms_epsilon"); w.Write(6u); w.Write(1e-5f);
        Str("tokenizer.ggml.model"); w.Write(8u); Str("llama");
        Str("tokenizer.ggml.tokens"); w.Write(9u); w.Write(8u); w.Write((ulong)vocab); tokens.ForEach(Str);
        Str("tokenizer.ggml.scores"); w.Write(9u); w.Write(6u); w.Write((ulong)vocab); for (int i = 0; i < vocab; i++) w.Write(0f);
        Str("tokenizer.ggml.token_type"); w.Write(9u); w.Write(5u); w.Write((ulong)vocab); types.ForEach(w.Write);
        U32("tokenizer.ggml.bos_token_id", 1);
        U32("tokenizer.ggml.eos_token_id", 2);
        U32("tokenizer.ggml.unknown_token_id", 0);
        Str("tokenizer.chat_template"); w.Write(8u); Str(ChatTemplate);

        ulong offset = 0;
        foreach (var (name, shape, data) in tensors)
        {
            Str(name);
            w.Write((uint)shape.Length);
            foreach (var d in shape) w.Write((ulong)d);
            w.Write(0u);
            w.Write(offset);
            offset += Align((ulong)data.Length * 4);
        }
        Pad(w);
        foreach (var (_, _, data) in tensors)
        {
            foreach (var f in data) w.Write(f);
            Pad(w);
        }
        w.Flush();
        return stream.ToArray();
    }

    private static ulong Align(ulong n) => (n + 31) / 32 * 32;

    private static void Pad(BinaryWriter w)
    {
        while (w.BaseStream.Position % 32 != 0) w.Write((byte)0);
    }
}
