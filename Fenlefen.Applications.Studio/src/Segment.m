function [segments, k] = Segment(w, segCountWeight, algorithm)
%SEGMENT Segments a weighted graph into groups of strongly linked nodes.
%   [SEGMENTS, K] = SEGMENT(W, SEGCOUNTWEIGHT, ALGORITHM) splits the n nodes of
%   the graph with the symmetric n-by-n weighted adjacency matrix W (weights
%   are similarities, 0 = no edge; W(i,i) may hold a node's inner weight, and
%   counts toward its degree) into K groups. SEGMENTS is an n-by-1 vector with
%   the 0-based group of each node, every value in 0..K-1 and every group used.
%
%   Nodes not joined by any path never share a group. Within each connected
%   part, ALGORITHM (the Studio's SegmentationAlgorithm enum) chooses:
%     0  Recursive two-way normalized cuts (Shi & Malik): a group is bisected
%        along the sweep of its second generalized eigenvector of
%        (D - W) x = lambda D x that has the smallest normalized cut
%        Ncut = cut(A,B)/vol(A) + cut(A,B)/vol(B), in [0, 2]; the split is
%        kept and both halves are bisected further while Ncut < T.
%     1  Spectral clustering with k-means (Ng, Jordan & Weiss): K is the number
%        of eigenvalues of the normalized Laplacian I - D^-1/2 W D^-1/2 (the
%        relaxed cost of each further group, in [0, 2]) below T; the rows of
%        the K first eigenvectors, scaled to unit length, are grouped by
%        k-means started from farthest points.
%
%   SEGCOUNTWEIGHT >= 0 weighs the number of groups against the weight of the
%   cuts: a further group is only paid for by a cut cheaper than
%   T = exp(-SEGCOUNTWEIGHT). 0 gives T = 1 (many groups), each step of 1
%   divides T by e, so large weights give one group per connected part.
%
%   Example: two triangles joined by one weak edge give K = 2.
%     w = kron(eye(2), ones(3) - eye(3)); w(3,4) = 0.05; w(4,3) = 0.05;
%     [segments, k] = Segment(w, 1, 0)

  w = sparse(double(w));
  w = (w + w') / 2;
  n = size(w, 1);
  t = exp(-segCountWeight);
  segments = zeros(n, 1);
  k = 0;
  comp = components(w);
  for c = 1:max([comp; 0])
    idx = find(comp == c);
    if numel(idx) == 1
      sub = 1;
    elseif algorithm == 0
      sub = ncutSegment(w(idx, idx), t);
    elseif algorithm == 1
      sub = spectralSegment(w(idx, idx), t);
    else
      error('Segment: unknown algorithm %d', algorithm);
    end
    segments(idx) = k + sub - 1;
    k = k + max(sub);
  end
end

function comp = components(w)
% Labels the connected parts of the graph 1, 2, ... (breadth-first search).
  n = size(w, 1);
  comp = zeros(n, 1);
  a = w > 0;
  c = 0;
  for s = 1:n
    if comp(s) == 0
      c = c + 1;
      comp(s) = c;
      front = s;
      while ~isempty(front)
        next = find(any(a(:, front), 2) & comp == 0);
        comp(next) = c;
        front = next;
      end
    end
  end
end

function labels = ncutSegment(w, t)
% Recursive two-way normalized cuts of a connected graph; labels 1..k.
  n = size(w, 1);
  labels = ones(n, 1);
  k = 1;
  stack = {(1:n)'};
  while ~isempty(stack)
    idx = stack{end};
    stack(end) = [];
    if numel(idx) < 2
      continue;
    end
    sw = w(idx, idx);
    comp = components(sw);
    if max(comp) > 1
      % A half that fell apart is split into its parts at no cost.
      parts = arrayfun(@(c) idx(comp == c), (1:max(comp))', 'UniformOutput', false);
    else
      d = full(sum(sw, 2));
      s = 1 ./ sqrt(d);
      [v, mu] = topEigs(sw, s, 2);
      % Second generalized eigenvector of (D - W) x = lambda D x.
      y = s .* v(:, 2);
      [~, p] = sort(y);
      wp = sw(p, p);
      vol = cumsum(d(p));
      inner = cumsum(full(2 * sum(tril(wp, -1), 2) + diag(wp)));
      cut = vol - inner;
      j = (1:numel(idx) - 1)';
      ncut = cut(j) ./ vol(j) + cut(j) ./ (vol(end) - vol(j));
      [best, j] = min(ncut);
      if best >= t
        continue;
      end
      parts = {idx(p(1:j)); idx(p(j + 1:end))};
    end
    for i = 2:numel(parts)
      k = k + 1;
      labels(parts{i}) = k;
    end
    stack = [stack; parts];
  end
end

function labels = spectralSegment(w, t)
% Spectral clustering of a connected graph; labels 1..k.
  n = size(w, 1);
  d = full(sum(w, 2));
  s = 1 ./ sqrt(d);
  % Few groups show in the first eigenvalues; otherwise all are counted.
  [v, mu] = topEigs(w, s, min(16, n));
  if numel(mu) < n && 1 - mu(end) < t
    m = full(spdiags(s, 0, n, n) * w * spdiags(s, 0, n, n));
    mu = eig((m + m') / 2);
    [v, mu] = topEigs(w, s, sum(1 - mu < t));
  end
  k = max(1, sum(1 - mu < t));
  if k == 1
    labels = ones(n, 1);
    return;
  end
  u = v(:, 1:k);
  u = u ./ sqrt(sum(u .^ 2, 2));
  % Farthest-point start: the node of largest degree, then each next centre the
  % node farthest from the centres so far.
  [~, first] = max(d);
  centres = u(first, :);
  dist = sum((u - centres) .^ 2, 2);
  for c = 2:k
    [~, far] = max(dist);
    centres(c, :) = u(far, :);
    dist = min(dist, sum((u - centres(c, :)) .^ 2, 2));
  end
  labels = zeros(n, 1);
  for iter = 1:100
    dist = sum(u .^ 2, 2) + sum(centres .^ 2, 2)' - 2 * u * centres';
    [~, newLabels] = min(dist, [], 2);
    if isequal(newLabels, labels)
      break;
    end
    labels = newLabels;
    for c = 1:k
      if any(labels == c)
        centres(c, :) = mean(u(labels == c, :), 1);
      end
    end
  end
  % Groups left empty are dropped so the labels stay dense.
  [~, ~, labels] = unique(labels);
  labels = labels(:);
end

function [v, mu] = topEigs(w, s, count)
% The COUNT largest eigenvalues MU (descending) and eigenvectors V of
% D^-1/2 W D^-1/2; eigs on large graphs, eig on small ones or if eigs fails.
  n = size(w, 1);
  m = spdiags(s, 0, n, n) * w * spdiags(s, 0, n, n);
  m = (m + m') / 2;
  flag = 1;
  if n > 64 && count <= n / 4
    % A few more than asked for, so that eigs converges on close eigenvalues.
    state = warning('off', 'all');
    [v, mu, flag] = eigs(m, min(count + 8, floor(n / 2)), 'la');
    warning(state);
  end
  if flag ~= 0
    [v, mu] = eig(full(m));
  end
  [mu, order] = sort(diag(mu), 'descend');
  mu = mu(1:count);
  v = v(:, order(1:count));
end
