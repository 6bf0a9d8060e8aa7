// S3 server for the tests: the npm package s3rver on 127.0.0.1:4569, data in the folder given as the
// first argument, with the buckets named after it. The AWS SDK for .NET sends object bodies with
// aws-chunked framing (STREAMING-AWS4-HMAC-SHA256-PAYLOAD), which s3rver would store as it arrives,
// so its store's putObject and putPart take the framing off first; and it encodes '@' in
// x-amz-copy-source as %40, which s3rver's decodeURI leaves as it is, so that header is decoded first.
const S3rver = require('s3rver');
const { Transform } = require('stream');

function unchunk() {
  const parts = [];
  return new Transform({
    transform(chunk, encoding, callback) { parts.push(chunk); callback(); },
    flush(callback) {
      let body = Buffer.concat(parts);
      for (;;) {
        const end = body.indexOf('\r\n');
        const size = parseInt(body.slice(0, end).toString().split(';')[0], 16);
        if (!(size > 0)) break;
        this.push(body.slice(end + 2, end + 2 + size));
        body = body.slice(end + 2 + size + 2);
      }
      callback();
    },
  });
}

function isChunked(content) {
  return content && content.headers && /^STREAMING-/.test(content.headers['x-amz-content-sha256'] || '');
}

function plainEncoding(headers) {
  const rest = (headers['content-encoding'] || '').split(',').map(s => s.trim()).filter(s => s && s !== 'aws-chunked');
  if (rest.length) headers['content-encoding'] = rest.join(','); else delete headers['content-encoding'];
}

const [directory, ...buckets] = process.argv.slice(2);
const server = new S3rver({ address: '127.0.0.1', port: 4569, silent: true, directory, configureBuckets: buckets.map(name => ({ name })) });
const store = server.store;
const putObject = store.putObject.bind(store);
store.putObject = object => {
  if (isChunked(object.content)) {
    object.content = object.content.pipe(unchunk());
    plainEncoding(object.metadata);
  }
  return putObject(object);
};
const putPart = store.putPart.bind(store);
store.putPart = (bucket, id, n, content) => putPart(bucket, id, n, isChunked(content) ? content.pipe(unchunk()) : content);
server.middleware.unshift(async (ctx, next) => {
  const source = ctx.req.headers['x-amz-copy-source'];
  if (source) ctx.req.headers['x-amz-copy-source'] = decodeURIComponent(source);
  await next();
});
server.run().then(address => console.log('S3rver listening on ' + address.address + ':' + address.port));
