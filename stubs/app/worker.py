"""Stand-in for DocSmith's converter, which can't be had here.

It speaks the converter's protocol with the window: JSON events on stdout, one a line, and the
window's answers on stdin. It asks for each page's text, counts what it gets, and writes for
each format a UTF-8 text file with the text lines and their places, not a real .pptx or .idml.
"""
import argparse
import itertools
import json
import os
import queue
import subprocess
import sys
import tempfile
import threading

PICTURES = {".png", ".jpg", ".jpeg", ".tif", ".tiff", ".bmp", ".gif", ".webp"}
ARABIC = [("\u0600", "\u06ff"), ("\u0750", "\u077f"), ("\u08a0", "\u08ff"),
          ("\ufb50", "\ufdff"), ("\ufe70", "\ufeff")]

printing = threading.Lock()
replies = queue.Queue()


def emit(event, **fields):
    with printing:
        print(json.dumps(dict(event=event, **fields), ensure_ascii=False), flush=True)


def listen():
    """Hands the window's replies on, and stops at once on "cancel"."""
    for line in sys.stdin:
        line = line.strip()
        if line == "cancel":
            emit("stopped")
            os._exit(0)
        if line:
            replies.put(json.loads(line))
    replies.put(None)


def tidy(text, args):
    if args.lookalikes:
        text = text.replace("ی", "ي").replace("ک", "ك")
    if args.tatweel:
        text = text.replace("ـ", "")
    return text


def is_arabic(c):
    return c.isalpha() and any(lo <= c <= hi for lo, hi in ARABIC)


def pages_of(path, folder):
    """A picture is its own page; a PDF's pages are rendered to PNG."""
    if os.path.splitext(path)[1].lower() in PICTURES:
        if not os.path.isfile(path):
            raise ValueError("file not found")
        return [path]
    done = subprocess.run(["pdftoppm", "-r", "150", "-png", path, os.path.join(folder, "page")],
                          capture_output=True, text=True)
    if done.returncode != 0:
        raise ValueError((done.stderr.strip() or "pdftoppm failed").splitlines()[-1])
    return [os.path.join(folder, n) for n in sorted(os.listdir(folder))]


def read(page, args, next_id):
    """Asks the window for the page's lines; raises on a reply with an error."""
    emit("ocr", id=next_id, image=page)
    while True:
        reply = replies.get()
        if reply is None:
            sys.exit(1)
        if reply.get("id") == next_id:
            break
    if reply.get("error"):
        raise ValueError(reply["error"])
    return [dict(line, text=tidy(line.get("text", ""), args)) for line in reply.get("lines", [])]


def convert(path, args, ids):
    with tempfile.TemporaryDirectory() as folder:
        pages = []
        for page in pages_of(path, folder):
            pages.append(read(page, args, next(ids)) if args.ocr_langs else [])
    lines = [line for page in pages for line in page]
    text = "".join(line["text"] for line in lines)
    emit("stats", pages=len(pages), blocks=len(lines), chars=len(text),
         arabic=sum(is_arabic(c) for c in text))
    out = []
    stem = os.path.splitext(os.path.basename(path))[0]
    folder = args.out or os.path.dirname(os.path.abspath(path))
    for fmt in args.formats.split(","):
        emit("building", fmt=fmt)
        target = os.path.join(folder, f"{stem}.{fmt}.txt")
        with open(target, "w", encoding="utf-8") as f:
            f.write(f"Written by the converter's stand-in: the text of {os.path.basename(path)}, "
                    f"not a real .{fmt} file.\n")
            for number, page in enumerate(pages, 1):
                f.write(f"\npage {number}\n")
                for line in page:
                    f.write("{text}\t(x {x:.3f}, y {y:.3f}, w {w:.3f}, h {h:.3f})\n".format(**line))
        out.append(target)
    return out


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--formats", required=True)
    parser.add_argument("--ocr-langs", default="")
    parser.add_argument("--lookalikes", action="store_true")
    parser.add_argument("--tatweel", action="store_true")
    parser.add_argument("--out", default="")
    parser.add_argument("inputs", nargs="*")
    args = parser.parse_args()
    threading.Thread(target=listen, daemon=True).start()
    ids = itertools.count(1)
    for done, path in enumerate(args.inputs, 1):
        emit("status", file=os.path.basename(path))
        try:
            emit("ok", file=os.path.basename(path), out=convert(path, args, ids))
        except (ValueError, OSError) as error:
            emit("err", file=os.path.basename(path), msg=str(error))
        emit("progress", done=done)
    emit("done")


if __name__ == "__main__":
    main()
