/*
 * Reads a pipe-separated text file into a tree of named nodes and exposes this through an
 * interface. Each line is one path from the top level down, and lines that share leading names
 * share nodes. The file also holds a confirm-result class and an extension that returns an
 * employee's start date.
 */
using API.HeThong.IHeThong;
using API.Models.DTO;

namespace API.HeThong.IHeThong
{
    public interface IXuLyDiaChi
    {
        Task<List<DiaChiNhap>> ParseDiaChiAsync(string path);
    }
}

namespace API.HeThong
{
    // What Swal.fire resolves to.
    public class SwalResult
    {
        public bool IsConfirmed { get; set; }
    }

    public class DiaChiNhap
    {
        public string Ten { get; set; } = "";
        public List<DiaChiNhap> Con { get; set; } = new();
    }

    // Reads the province → district → ward tree: one line a ward, "Tỉnh|Huyện|Xã".
    public class XuLyDiaChi : IXuLyDiaChi
    {
        public async Task<List<DiaChiNhap>> ParseDiaChiAsync(string path)
        {
            var tree = new List<DiaChiNhap>();
            foreach (var line in await File.ReadAllLinesAsync(path))
            {
                // Blank or whitespace-only lines are skipped, so they never add an unnamed root.
                if (string.IsNullOrWhiteSpace(line)) continue;
                // Each line walks down from the roots. For example, "A|B|C" followed by "A|B|D"
                // yields one A with one B that has children C and D.
                var level = tree;
                foreach (var ten in line.Split('|', StringSplitOptions.TrimEntries))
                {
                    // The match is an exact, case-sensitive linear search within one level only. A
                    // repeated line adds nothing, and the same name under different parents stays
                    // separate.
                    var node = level.FirstOrDefault(x => x.Ten == ten);
                    if (node == null) level.Add(node = new DiaChiNhap { Ten = ten });
                    level = node.Con;
                }
            }
            return tree;
        }
    }
}

namespace API.Extensions
{
    public static class NhanVienExtensions
    {
        public static DateTime GetNgayVaoLam(this NhanVienDTO nhanVien) => nhanVien.NgayVaoLam;
    }
}
