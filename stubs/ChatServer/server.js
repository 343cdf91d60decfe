// Stand-in for the game's alliance chat server (socket.io), as SocketManager talks to it: rooms by
// alliance and channel, each room's history kept in memory, every value sent as a string.
// Port from CHAT_SERVER_PORT (default 4567), on 127.0.0.1.
const { createServer } = require("http");
const { Server } = require("socket.io");

const port = Number(process.env.CHAT_SERVER_PORT || 4567);
const http = createServer();
const io = new Server(http);
const rooms = new Map(); // room -> its last 21 lines {username, content, date}, oldest first
const now = () => String(Math.floor(Date.now() / 1000));

io.on("connection", (socket) => {
  socket.emit("connected", { time: now() });
  socket.on("add_user", (d) => {
    if (!d || socket.data.room) return;
    const room = String(d.alliance_id) + "_" + String(d.db_channel);
    socket.data.room = room;
    socket.data.username = String(d.username);
    socket.join(room);
    if (!rooms.has(room)) rooms.set(room, []);
    socket.emit("get_chat", { time: now(), res: [...rooms.get(room)].reverse() });
  });
  socket.on("new_message", (d) => {
    const room = socket.data.room;
    if (!room || !d || d.message == null) return;
    const line = { username: socket.data.username, content: String(d.message), date: now() };
    const lines = rooms.get(room);
    lines.push(line);
    if (lines.length > 21) lines.shift();
    socket.to(room).emit("new_message", { username: line.username, message: line.content, time: line.date });
  });
});

http.listen(port, "127.0.0.1", () => console.log("chat server on 127.0.0.1:" + port));
